/*
 * Reads and writes scheduled workflows in the repository resolved from the IoC container. Each
 * public method first calls RepositoryConfigured, and when no repository is registered or its
 * version check fails, it returns null, false or an empty sequence, or does nothing. Listing and
 * saving go through the special report-schedule folder, which throws if the repository lacks it;
 * lookups by id, existence checks and deletes use the id string directly.
 * ScheduledWorkflowRepositoryProperties holds two key name strings.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Scheduler.Repository
{
    public class ScheduledWorkflowRepositoryProperties
    {
        public const string RunAs = "ScheduledWorkflow.RunAs";
        public const string Enabled = "ScheduledWorkflow.Enabled";
    }

    public class ScheduledWorkflowRepositoryProvider
    {
        /// <summary>
        /// Gets the workflow with the specified id. Returns null if no such workflow exists.
        /// </summary>
        public ScheduledWorkflow GetWorkflow(Guid id, IRepositoryUser user)
        {
            Contract.RequiresNotEmpty(id, nameof(id));

            ScheduledWorkflow workflow = null;
            if (RepositoryConfigured())
            {
                // Validation messages from the lookup are discarded.
                workflow = IocContainer.Instance.Get<IQuasaRiaRepository>()
                        .RepositoryObjects.Get<ScheduledWorkflow>(id.ToString(), user, out var validationMessages);
            }

            return workflow;
        }

        public bool Exists(Guid workflowId)
        {
            bool exists = false;

            if (RepositoryConfigured())
            {
                var descriptor = IocContainer.Instance.Get<IQuasaRiaRepository>()
                        .RepositoryObjects.GetRepositoryObjectDescriptor(workflowId.ToString(), false);

                // A descriptor that is missing, not marked as existing, or marked deleted counts
                // as absent.
                exists = (descriptor != null && descriptor.Exists && !descriptor.Deleted);
            }

            return exists;
        }

        public IEnumerable<ScheduledWorkflow> GetAllWorkflows()
        {
            IEnumerable<ScheduledWorkflow> workflows = Enumerable.Empty<ScheduledWorkflow>();

            if (RepositoryConfigured())
            {
                var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
                RepositoryFolder sheduledWorkflowFolder = GetScheduledWorkflowFolder(repository);
                // Only objects in the schedule folder are listed, keyed by the folder id string;
                // validation messages are discarded.
                workflows = repository
                        .RepositoryObjects.GetAll<ScheduledWorkflow>(sheduledWorkflowFolder.Id.ToString(), out var validationMessages);
            }

            return workflows;
        }

        public void SaveWorkflow( ScheduledWorkflow workflow, IRepositoryUser user )
        {
            Contract.RequiresNotNull(workflow, nameof(workflow));
            Contract.RequiresNotEmpty(workflow.Id, nameof(workflow.Id));

            if (RepositoryConfigured())
            {
                var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
                RepositoryFolder folder = GetScheduledWorkflowFolder(repository);
                // The folder is looked up on every save, so a repository without it throws
                // InvalidOperationException before anything is written.
                repository.RepositoryObjects.Save(folder.Id.ToString(), workflow, user, "Saving Scheduled Workflow.");
            }
        }

        public bool DeleteWorkflow(Guid id, IRepositoryUser user)
        {
            Contract.RequiresNotEmpty(id, nameof(id));

            bool deleted = false;

            if (RepositoryConfigured())
            {
                // Returns whatever the repository reports, and false when the repository is not
                // configured.
                deleted = IocContainer.Instance.Get<IQuasaRiaRepository>()
                        .RepositoryObjects.Delete(id.ToString(), user);
            }

            return deleted;
        }

        private bool RepositoryConfigured()
        {
            bool configured = false;
            // TryGetService lets the provider run when no repository is registered, and
            // RepositoryVersionOk gates every operation on a compatible repository.
            if (IocContainer.Instance.TryGetService<IQuasaRiaRepository>(out IQuasaRiaRepository repository))
            {
                configured = repository.RepositoryVersionOk;
            }

            return configured;
        }

        private RepositoryFolder GetScheduledWorkflowFolder(IQuasaRiaRepository repository )
        {
            var folder = repository.Folders.GetSpecialFolder(FolderType.ReportSchedule);
            if (folder == null)
            {
                throw new InvalidOperationException("The workflow folder does not exist, please ensure your repository is upgraded to the latest version.");
            }
            return folder;
        }
    }


}
