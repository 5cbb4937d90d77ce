/*
 * Sends a scheduled-workflow email and can attach report results from earlier tasks as generated
 * files. Execute loads the email settings through the server API. It then decides whether to send,
 * either from SendEmailIfNoReportResults or by checking whether any earlier task produced rows,
 * and blocks on SendEmailAsync. SendEmailAsync builds attachments according to AttachmentOption
 * and FileType, appends a signature naming the workflow and machine, and hands everything to a
 * sender from EmailSenderFactory. The settings live in private fields persisted by Json.NET, and
 * Clone gives the copy its own address lists.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Email;
using QuasaRia.Core.Helpers.Exporting;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Repository.SystemSettings;
using QuasaRia.Core.Scheduler.Email;
using QuasaRia.Core.Scheduler.Models.Results;
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using Microsoft.Extensions.Logging;
using MimeKit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using QuasaRia.Core.Repository.Email;

namespace QuasaRia.Core.Scheduler.Tasks.Email
{
    /// <summary>
    /// OptIn means Json.NET reads and writes only members marked JsonProperty, here the private
    /// fields; the public properties themselves are never serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EmailTask : PackageItemsWorkflowTask
    {
        /// <summary>
        /// SendEmailAsync handles each of these three members; any other stored value makes it
        /// throw.
        /// </summary>
        public enum AttachmentOptions
        {
            [Description("Combine Results into one file")]
            CombineResultsOneFile = 0,

            [Description("A file for each result")]
            FileEachResult = 1,

            [Description("Do not add any attachments")]
            DoNothing = 2
        }

        /// <summary>
        /// Include writes the value even when it equals the default, CombineResultsOneFile (0), so
        /// the stored JSON always states the chosen option.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] private AttachmentOptions attachmentOption;
        /// <summary>
        /// The property setters refill this list in place instead of replacing the reference, so
        /// the field keeps one list for the task's lifetime.
        /// </summary>
        [JsonProperty] private List<string> toEmailAddresses = new List<string>();
        [JsonProperty] private List<string> ccEmailAddresses = new List<string>();

        [JsonProperty]
        private string subject;

        [JsonProperty]
        private string message;

        [JsonProperty]
        private string attachmentFileName;

        /// <summary>
        /// When false, the email goes out only if some earlier task result has a row; see
        /// ReportRowResultsExistForWorkflow.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool sendEmailIfNoReportResults;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private GenerationFileType fileType;

        public AttachmentOptions AttachmentOption
        {
            get => this.attachmentOption;
            set => this.attachmentOption = value;
        }

        public IEnumerable<string> ToEmailAddresses {
            get => this.toEmailAddresses;
            // Clears and then copies value into the existing list; a null value makes AddRange
            // throw ArgumentNullException.
            set
            {
                this.toEmailAddresses.Clear();
                this.toEmailAddresses.AddRange(value);
            }
        }

        public IEnumerable<string> CcEmailAddresses
        {
            get => this.ccEmailAddresses;
            set
            {
                this.ccEmailAddresses.Clear();
                this.ccEmailAddresses.AddRange(value);
            }
        }

        public string Subject
        {
            get => this.subject;
            set => this.subject = value;
        }

        public string Message
        {
            get => this.message;
            set => this.message = value;
        }

        public string AttachmentFileName
        {
            get => this.attachmentFileName;
            set => this.attachmentFileName = value;
        }

        public bool SendEmailIfNoReportResults
        {
            get => this.sendEmailIfNoReportResults;
            set => this.sendEmailIfNoReportResults = value;
        }

        public GenerationFileType FileType
        {
            get => this.fileType;
            set => this.fileType = value;
        }

        /// <summary>
        /// Throws SmtpNotConfiguredException before looking at any results when the settings are
        /// null or their auth type is None. An unconfigured server therefore fails the task even on
        /// runs that would not have sent anything.
        /// </summary>
        public override TaskResult Execute(WorkflowRunArgs runArgs)
        {
            this.logger.LogDebug(string.Format("Sending Email. To: {0}  Subject: {1}", string.Join(", ", this.toEmailAddresses), this.subject));

            var sendEmailSettingsResult = new EmailSettingsApi(runArgs.ApiConnection).GetEmailSettings();
            var sendEmailSettings = this.GetResponseOrThrowError<SendEmailSettings>(sendEmailSettingsResult);
            if (sendEmailSettings == null || sendEmailSettings.SendEmailAuthType == SendEmailAuthType.None)
            {
                throw new SmtpNotConfiguredException();
            }
          
            var shouldSendEmail = false;
            if (this.sendEmailIfNoReportResults)
            {
                shouldSendEmail = true;
            }
            else
            {
                // Scans every earlier task result, not only those GetReportResultsToProcess
                // selects for attaching, so the email can still be sent with no attachments.
                shouldSendEmail = ReportRowResultsExistForWorkflow(runArgs);
            }

            if (shouldSendEmail)
            {
                // Blocks the calling thread until the send finishes; an exception from
                // SendEmailAsync surfaces here wrapped in an AggregateException.
                Task.Run(() => this.SendEmailAsync(runArgs, sendEmailSettings)).Wait();
            }
            else
            {
                this.logger.LogDebug("Not sending an email because there were no report results found in the workflow run results.");
            }

            return new EmptyTaskResult();
        }

        public override object Clone()
        {
            // Replaces both lists with new List instances holding the same addresses. The setters
            // clear and refill in place, so without this, changing recipients on one task could
            // change the other's.
            var clone = (EmailTask)base.Clone();
            clone.toEmailAddresses = new List<string>(this.toEmailAddresses);
            clone.ccEmailAddresses = new List<string>(this.ccEmailAddresses);
            return clone;
        }

        private async Task SendEmailAsync(WorkflowRunArgs runArgs, SendEmailSettings sendEmailSettings)
        {
            var attachments = new List<MimePart>();

            // The base-class helper chooses which earlier results to use and receives fileType as
            // well.
            var reports = this.GetReportResultsToProcess(runArgs.WorkflowResult.TaskRunResults, this.fileType);
            switch (this.attachmentOption)
            {
                case AttachmentOptions.CombineResultsOneFile:
                    // With no results, nothing is added and the email is sent without an
                    // attachment.
                    if (this.TryCreateOneAttachment(reports, out var attachmentToAdd))
                    {
                        attachments.Add(attachmentToAdd);
                    }

                    break;

                case AttachmentOptions.FileEachResult:
                    // Produces one file per result, named by the helper because CreateFile gets a
                    // null name; attachmentFileName is not used in this mode.
                    foreach (var reportAndResult in reports)
                    {
                        if (this.TryCreateAttachment(reportAndResult, out var tmp))
                        {
                            attachments.Add(tmp);
                        }
                    }

                    break;
                case AttachmentOptions.DoNothing:
                    //do nothing
                    break;
                default:
                    // Reached only for a stored value outside the three members, for example 3
                    // read from JSON.
                    throw new NotImplementedException();
            }

            // Each address string is used as both display name and address; Select is lazy, so the
            // strings are only enumerated when the sender reads them.
            var toAddresses = this.toEmailAddresses.Select(x => new MailboxAddress(x, x));
            var ccAddresses = this.ccEmailAddresses.Select(x => new MailboxAddress(x, x));
            var fullMessage = this.AppendSchedulerSignature(this.message, runArgs.WorkflowResult.ScheduledWorkflow);
            // The sender is created only after all attachments are built, so a file-generation
            // failure stops the task before any sender exists.
            var sender = await EmailSenderFactory.CreateAsync(sendEmailSettings);
            sender.SendAsText(toAddresses, ccAddresses, this.subject, fullMessage, attachments);
        }

        /// <summary>
        /// Example: message "Report attached", workflow "Daily", machine SRV1 gives "Report
        /// attached", a blank line, "-----", then "QuasaRia scheduler email from workflow 'Daily'.
        /// Originating from server 'SRV1'.". A null message starts the builder empty.
        /// </summary>
        private string AppendSchedulerSignature(string message, ScheduledWorkflow scheduledWorkflow)
        {
            var sb = new StringBuilder(message);
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine("-----");
            sb.AppendLine("QuasaRia scheduler email from workflow '" + scheduledWorkflow.Name + "'. Originating from server '" + Environment.MachineName + "'.");

            return sb.ToString();
        }

        /// <summary>
        /// Returns true whenever CreateFile returns; a failure surfaces as an exception rather than
        /// as false. Passing a null name lets the helper choose the file name.
        /// </summary>
        private bool TryCreateAttachment(ReportResults reportAndResultPair, out MimePart attachmentToAdd)
        {
            var generatedFile = ReportResultToFileHelper.CreateFile(reportAndResultPair, this.fileType, null);
            attachmentToAdd = CreateAttachment(generatedFile);
            return true;
        }

        /// <summary>
        /// Combines all results into one file named from attachmentFileName; for an empty sequence
        /// it returns false and leaves the attachment null.
        /// </summary>
        private bool TryCreateOneAttachment(IEnumerable<ReportResults> reportAndResultPairs, out MimePart attachmentToAdd)
        {
            var attachmentAdded = false;
            attachmentToAdd = null;

            if (reportAndResultPairs.Any())
            {
                var generatedFile = ReportResultToFileHelper.CreateFile(reportAndResultPairs, this.fileType, this.attachmentFileName);
                attachmentToAdd = CreateAttachment(generatedFile);
                attachmentAdded = true;
            }

            return attachmentAdded;
        }

        /// <summary>
        /// The whole file stays in memory: the attachment content wraps FileData in a MemoryStream,
        /// and the name comes from ToSafeFilenameWithExtension.
        /// </summary>
        private static MimePart CreateAttachment(GeneratedFile generatedFile)
        {
            var filename = generatedFile.ToSafeFilenameWithExtension();
            return new MimePart
            {
                FileName = filename,
                Content = new MimeContent(new MemoryStream(generatedFile.FileData))
            };
        }

        /// <summary>
        /// Walks task results in order and stops at the first pair whose Result.HasResult is true.
        /// Tasks whose Result is null or that yield no pairs are skipped, so a workflow without
        /// report results returns false.
        /// </summary>
        private static bool ReportRowResultsExistForWorkflow(WorkflowRunArgs runArgs)
        {
            var rowResultsFound = false;
            foreach (var taskResult in runArgs.WorkflowResult.TaskRunResults)
            {
                var reportAndResults = taskResult.Result?.GetReportAndResultPairs();
                if (reportAndResults == null || !reportAndResults.Any()) continue;

                foreach (var reportAndResult in reportAndResults)
                {
                    if (reportAndResult.Result.HasResult)
                    {
                        rowResultsFound = true;
                        break;
                    }
                }

                if (rowResultsFound) break;
            }

            return rowResultsFound;
        }
    }

    /// <summary>
    /// Execute throws this both when no settings come back and when the auth type is None.
    /// </summary>
    public class SmtpNotConfiguredException : Exception
    {
        public SmtpNotConfiguredException() : base("Could not send email because the SMTP server has not been configured in QuasaRia.")
        {
        }
    }
}
