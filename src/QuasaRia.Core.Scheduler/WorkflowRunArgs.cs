/*
 * Gathers everything a workflow run needs before any task starts: the run-as user and that user's
 * dimension security, a licence checker, the server connection, security info, the cancellation
 * token and a new result model for the run. The constructor is private, so Build is the only way
 * to create one. Build checks the run-as user, then loads the security items, then the licencing,
 * each through a server API resolved from the global container. It throws on the first failure, so
 * no result model is made unless all three steps succeed.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.DimensionSecurity;
using QuasaRia.Core.ApiClient.Licencing;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Scheduler.Models.Results;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Helpers.Licencing;
using System.Linq;
using QuasaRia.Core.Scheduler.Repository;

namespace QuasaRia.Core.Scheduler
{
	public class WorkflowRunArgs
	{
		public ThreadCancellationToken ThreadCancellationToken { get; }
		public WorkflowResultModel WorkflowResult { get; }
		public DateTime ScheduledStartTime { get; }
		public Guid RunAsUserId { get; }
		public IEnumerable<DimensionSecurityItem> DimensionSecurityItems { get; }
		public LicenceChecker LicenceChecker { get; }
		public QuasaRiaServerApiConnection ApiConnection { get; }
        public ISecurityInfo SecurityInfo { get; }

		private WorkflowRunArgs(WorkflowResultModel workflowRunResult,
			DateTime scheduledStartTime, Guid runAsUserId,
			IEnumerable<DimensionSecurityItem> dimensionSecurityItems,
			LicenceChecker licenceChecker, QuasaRiaServerApiConnection apiConnection, ISecurityInfo securityInfo, ThreadCancellationToken threadCancellationToken)
		{
			WorkflowResult = workflowRunResult;
			ScheduledStartTime = scheduledStartTime;
			RunAsUserId = runAsUserId;
			DimensionSecurityItems = dimensionSecurityItems;
			LicenceChecker = licenceChecker;
			ApiConnection = apiConnection;
		    SecurityInfo = securityInfo;
		    ThreadCancellationToken = threadCancellationToken;
        }

		public static WorkflowRunArgs Build(ScheduledWorkflow scheduledWorkflow, Guid workflowRunResultId, string schedulerService, DateTime scheduledStartTime, bool runNow, QuasaRiaServerApiConnection apiConnection, ISecurityInfo securityInfo, ThreadCancellationToken threadCancellationToken)
		{
			EnsureRunAsUserExists(scheduledWorkflow.RunAs);
			IEnumerable<DimensionSecurityItem> dimensionSecurityItems = GetRunAsUserDimensionSecurityItems(scheduledWorkflow);
			// Licencing is fetched again for every run, so each run gets the keys the server holds
			// at that time.
			LicenceChecker licenceChecker = GetLicencing();

			// The run id comes from the caller rather than being generated here, and runNow is
			// passed through to the result model.
			WorkflowResultModel workflowRunResult = new WorkflowResultModel(workflowRunResultId, scheduledWorkflow, schedulerService, scheduledStartTime, runNow);
			return new WorkflowRunArgs(workflowRunResult, scheduledStartTime, scheduledWorkflow.RunAs, dimensionSecurityItems, licenceChecker, apiConnection, securityInfo, threadCancellationToken);
		}


		private static IEnumerable<DimensionSecurityItem> GetRunAsUserDimensionSecurityItems(ScheduledWorkflow scheduledWorkflow)
		{
			DimensionSecurityApi dimensionSecurityApi = IocContainer.Instance.Get<DimensionSecurityApi>();
			// The items are fetched for the workflow's RunAs user, not for the caller.
			QuasaRiaServerApiResult<IEnumerable<DimensionSecurityItem>> dimensionSecurityApiResult = dimensionSecurityApi.DimensionSecurityForUser(scheduledWorkflow.RunAs);
			if (dimensionSecurityApiResult.ResultOk == false)
			{
				throw new Exception(dimensionSecurityApiResult.GetErrorMessage("Failed to configure user dimension security items for the run as user"));
			}
			return dimensionSecurityApiResult.Result;
		}

		private static void EnsureRunAsUserExists(Guid userId)
		{
			QuasaRiaServerRepositoryObjectsApi repositoryItemsApi = IocContainer.Instance.Get<QuasaRiaServerRepositoryObjectsApi>();
			// The user is looked up as a repository object by its Guid in text form.
			QuasaRiaServerApiResult<ApiClient.Models.RepositoryObjects.RepositoryObjectDescriptorModel> getRepositoryObjectDescriptorApiResult = repositoryItemsApi.GetRepositoryObjectDescriptor(userId.ToString(), false);
			if (getRepositoryObjectDescriptorApiResult.ResultOk == false)
			{
				throw new Exception(getRepositoryObjectDescriptorApiResult.GetErrorMessage($"Failed to find the Run As User '{userId}' in the repository."));
			}
			ApiClient.Models.RepositoryObjects.RepositoryObjectDescriptorModel descriptor = getRepositoryObjectDescriptorApiResult.Result;
			// A call can succeed yet return a descriptor that is missing or marked deleted, so
			// both cases are checked separately from ResultOk.
			if(descriptor.Exists == false || getRepositoryObjectDescriptorApiResult.Result.Deleted)
			{
				throw new Exception($"The Run As User '{ descriptor.Name }' does not exist in the repository anymore.");
			}
		}

		private static LicenceChecker GetLicencing()
		{
			LicenceChecker licenceChecker = null;
			LicencingApi licencingApi = IocContainer.Instance.Get<LicencingApi>();
			QuasaRiaServerApiResult<ApiClient.Models.Licencing.QuasaRiaLicencingModel> licencingApiResult = licencingApi.Licencing();

			if (licencingApiResult.ResultOk == false)
			{
				throw new Exception(licencingApiResult.GetErrorMessage("Scheduler failed to get licencing from the QuasaRia Server."));
			}
			ApiClient.Models.Licencing.QuasaRiaLicencingModel licencing = licencingApiResult.Result;
			// An empty key list throws instead of leaving the checker null, so every built
			// WorkflowRunArgs has a LicenceChecker.
			if (licencing.LicenceKeys.Count() > 0)
			{
				// The checker gets the server's TimeNow along with the keys.
				licenceChecker = new LicenceChecker(licencing.LicenceKeys, licencing.TimeNow);
			}
			else
			{
				throw new Exception("QuasaRia has no valid licence keys set");
			}
			return licenceChecker;
		}
	}
}
