/*
 * Uploads generated report files from earlier workflow tasks to a remote server, over plain FTP
 * with WebClient or over SFTP with SSH.NET, depending on SecureFtp. Execute chooses between one
 * combined file and one file per result. Each file then goes through UploadFile, which picks the
 * protocol, and the remote location is built from host, port, subFolder and the file's safe name.
 * The password is stored only in encrypted form and decrypted for each upload. A run that finds no
 * results throws instead of succeeding quietly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers.Exporting;
using QuasaRia.Core.RepositoryObjects.Users;
using QuasaRia.Core.Scheduler.Tasks.Files;
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using Newtonsoft.Json;
using Renci.SshNet;

namespace QuasaRia.Core.Scheduler.Tasks.FTP
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FtpTask : PackageItemsWorkflowTask
    {
        [JsonProperty] private string host;
        [JsonProperty] private int port;
        [JsonProperty] private string subFolder;
        [JsonProperty] private bool secureFtp;
        [JsonProperty] private string username;
        /// <summary>
        /// Holds the ciphertext produced by SetPassword and is serialized as is, so the task JSON
        /// never contains the plain password.
        /// </summary>
        [JsonProperty] private string encryptedPassword;
        /// <summary>
        /// Anonymous is accepted only for plain FTP; the SFTP path throws for it.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] private FtpSecurity securityMode;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] private GenerationOptions generationOption;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] private GenerationFileType fileType;
        /// <summary>
        /// Used only when results are combined into one file; per-result files get names from the
        /// helper.
        /// </summary>
        [JsonProperty] private string filename;

        public string Host
        {
            get => this.host;
            set => this.host = value;
        }

        public int Port
        {
            get => this.port;
            set => this.port = value;
        }

        public string SubFolder
        {
            get => this.subFolder;
            set => this.subFolder = value;
        }

        public bool SecureFtp
        {
            get => this.secureFtp;
            set => this.secureFtp = value;
        }

        public string Username
        {
            get => this.username;
            set => this.username = value;
        }

        public string EncryptedPassword
        {
            get => this.encryptedPassword;
            set => this.encryptedPassword = value;
        }

        public FtpSecurity SecurityMode
        {
            get => this.securityMode;
            set => this.securityMode = value;
        }

        public GenerationOptions GenerationOption
        {
            get => this.generationOption;
            set => this.generationOption = value;
        }

        public GenerationFileType FileType
        {
            get => this.fileType;
            set => this.fileType = value;
        }

        public string Filename
        {
            get => this.filename;
            set => this.filename = value;
        }

        public FtpTask()
        {
            this.Description = "Upload Files via FTP";
        }

        /// <summary>
        /// Uses the same Phrases.Stuff key as SetPassword, so only values written by SetPassword
        /// with that key decrypt correctly.
        /// </summary>
        public string GetDecryptedPassword()
        {
            return this.encryptedPassword.Decrypt(Phrases.Stuff);
        }

        public void SetPassword(string plaintextPassword)
        {
            this.encryptedPassword = plaintextPassword.Encrypt(Phrases.Stuff);
        }

        public override TaskResult Execute(WorkflowRunArgs runArgs)
        {
            var reports = this.GetReportResultsToProcess(runArgs.WorkflowResult.TaskRunResults, this.fileType);

            var saved = false;
            // Unlike EmailTask there is no option to skip files, and any value other than these
            // two throws.
            switch (this.generationOption)
            {
                case GenerationOptions.CombineResultsOneFile:
                    saved = this.UpoloadFileForAllResults(reports);
                    break;
                case GenerationOptions.FileEachResult:
                    saved = this.UploadFileForEachResult(reports);
                    break;
                default:
                    throw new NotImplementedException();
            }

            // saved is false only when the selected results are empty, since both helpers set it
            // once they upload a file.
            if (!saved)
            {
                throw new Exception("The FTP task did not find any reports to upload.");
            }

            return new EmptyTaskResult();
        }

        /// <summary>
        /// Builds a single file from all results using filename; returns false without connecting
        /// when there are none.
        /// </summary>
        private bool UpoloadFileForAllResults(IEnumerable<QuasaRia.Core.Reports.Olap.Results.ReportResults> reportAndResultPairs)
        {
            var any = false;
            if (reportAndResultPairs.Any())
            {
                any = true;
                var generatedFile = ReportResultToFileHelper.CreateFile(reportAndResultPairs, fileType, filename);
                this.UploadFile(generatedFile);
            }

            return any;
        }

        /// <summary>
        /// Uploads each file as soon as it is generated, so a failure partway leaves the earlier
        /// files already on the server.
        /// </summary>
        private bool UploadFileForEachResult(IEnumerable<QuasaRia.Core.Reports.Olap.Results.ReportResults> reportAndResultPairs)
        {
            var any = false;
            foreach (var reportAndResultPair in reportAndResultPairs)
            {
                var generatedFile = ReportResultToFileHelper.CreateFile(reportAndResultPair, this.fileType, null);
                UploadFile(generatedFile);
                any = true;
            }

            return any;
        }

        private void UploadFile(GeneratedFile generatedFile)
        {
            if (this.SecureFtp)
            {
                this.UploadFileViaSFTP(generatedFile);
            }
            else
            {
                this.UploadFileViaFtp(generatedFile);
            }
        }

        /// <summary>
        /// Anonymous throws, UsernamePassword uploads and returns, and any other value falls
        /// through to the throw after the switch.
        /// </summary>
        private void UploadFileViaSFTP(GeneratedFile generatedFile)
        {
            switch (this.SecurityMode)
            {
                case FtpSecurity.Anonymous:
                    throw new NotImplementedException("SFTP does not support Anonymous credentials.");
                case FtpSecurity.UsernamePassword:
                    using (var client = new SftpClient(host, port, username, this.GetDecryptedPassword()))
                    {
                        client.Connect();
                        if (client.IsConnected)
                        {
                            // The in-memory file bytes are streamed straight to the server without
                            // touching local disk.
                            var stream = new MemoryStream(generatedFile.FileData);
                            var remotePath = this.CreateRemotePath(generatedFile);
                            // The true argument lets an existing remote file with the same path be
                            // overwritten.
                            client.UploadFile(stream, remotePath, true);
                            client.Disconnect();
                        }
                        else {
                            throw new Exception("Could not establish connection to Server with SFTP. Check your settings.");
                        }
                    }

                    return;
            }

            throw new NotImplementedException(this.SecurityMode.ToString());
        }

        private void UploadFileViaFtp(GeneratedFile generatedFile)
        {
            using (var client = new WebClient())
            {
                switch (this.SecurityMode)
                {
                    case FtpSecurity.Anonymous:
                        // Follows the usual anonymous FTP login with user "anonymous".
                        client.Credentials = new NetworkCredential("anonymous", "guest");
                        break;
                    case FtpSecurity.UsernamePassword:
                        client.Credentials = new NetworkCredential(username, this.GetDecryptedPassword());
                        break;
                    default:
                        throw new NotImplementedException(this.SecurityMode.ToString());
                }

                var uri = CreateUri(generatedFile);
                // "STOR" makes WebClient issue an FTP store of the bytes to the path in the URI.
                client.UploadData(uri, "STOR", generatedFile.FileData);
            }
        }

        private string CreateUri(GeneratedFile generatedFile)
        {
            var uri = $"ftp://{this.host}:{this.port}";
            if (!string.IsNullOrEmpty(this.subFolder) && this.subFolder != "/")
            {
                uri += "/" + this.subFolder;
            }

            uri += "/" + generatedFile.ToSafeFilenameWithExtension();
            return uri;
        }

        /// <summary>
        /// Same folder rule as CreateUri but without scheme or host: subFolder "out" gives
        /// "/out/sales.csv", and an empty subFolder or "/" gives "/sales.csv".
        /// </summary>
        private string CreateRemotePath(GeneratedFile generatedFile)
        {
            string path;
            if (!string.IsNullOrEmpty(this.subFolder) && this.subFolder != "/")
            {
                path = "/" + this.subFolder;
            }
            else
            {
                path = string.Empty;
            }
            
            path += "/" + generatedFile.ToSafeFilenameWithExtension();
            return path;
        }
    }
}
