using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using netDumbster.smtp;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.ApiClient.DimensionSecurity;
using QuasaRia.Core.ApiClient.Licencing;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.ApiClient.Models.Security.Authentication;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.Applications;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Dates;
using QuasaRia.Core.IoC;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Scheduler;
using QuasaRia.Core.Scheduler.ClassMapping;
using QuasaRia.Core.Scheduler.Tasks;
using QuasaRia.Core.Scheduler.Models.Results;
using QuasaRia.Core.Scheduler.Tasks.Email;
using QuasaRia.Core.Scheduler.Tasks.Files;
using QuasaRia.Core.Scheduler.Tasks.Reports;
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Tests.Engine;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Web;
using Xunit;

namespace QuasaRia.Tests.Scheduler
{
    /// <summary>
    /// Workflows built by WorkflowRunArgs.Build and run by ScheduledWorkflowEngine against the server stand-in, as the
    /// WorkerService runs them; e-mail goes to an in-process SMTP server.
    /// </summary>
    [Collection("IocContainer")]
    public class WorkflowEngineTests : IAsyncLifetime
    {
        private const string Password = "Test-Passw0rd";
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "WorkflowEngineTests-" + Guid.NewGuid().ToString("N"));
        private readonly QuasaRiaServerApiConnection connection = new QuasaRiaServerApiConnection();
        private readonly SimpleSmtpServer smtp = SimpleSmtpServer.Start(FreePort());
        private WebApplication app;
        private SecurityInfoStub securityInfo;

        public async Task InitializeAsync()
        {
            const string Smtp = "--QuasaRiaServer:SystemSettings:EmailSettings:SmtpBasicAuthSettings:";
            app = QuasaRiaServer.Program.CreateApp(new[]
            {
                "--urls", "http://127.0.0.1:0", "--QuasaRiaServer:DataFolder=" + dataFolder, "--QuasaRiaServer:AdminPassword=" + Password,
                "--QuasaRiaServer:LicenceKeys:0=not-a-signed-key", "--QuasaRiaServer:SystemSettings:EmailSettings:SendEmailAuthType=SMTPBasicAuth",
                Smtp + "ServerAddress=localhost", Smtp + "Port=" + smtp.Configuration.Port, Smtp + "AnonymousAuthentication=true", Smtp + "FromEmailAddress=scheduler@localhost"
            });
            await app.StartAsync();
            ApplicationInfo.SetApplicationInfo(new ApplicationInfo(QuasaRiaApplication.WorkerService, "Worker Service", "Worker Service", false, "", null));
#pragma warning disable CS0618
            connection.ChangeBaseUri(new ServerUrl { Url = app.Urls.First() });
#pragma warning restore CS0618
            var login = await new LoginApi(connection).DoLoginQuasaRiaAuthenticationAsync("Admin", Password, "test");
            connection.SaveTokens(login.Result.TokenSet);
            securityInfo = new SecurityInfoStub(ClaimsResponseModel.CreateFromModel((await new LoginApi(connection).GetMyClaims()).Result));
            UseWorkerContainer();
        }

        private void UseWorkerContainer()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddLogging().AddSingleton<ICurrentDateProvider, CurrentDateProvider>();
            services.AddSingleton(new MappingsBuilder().AddProfile<QuasaRia.Core.ApiClient.Models.ClassMappings>().AddProfile<SchedulerClassMappings>().Build());
            services.AddSingleton(new LicencingApi(connection, securityInfo)).AddSingleton(new DimensionSecurityApi(connection)).AddSingleton(new QuasaRiaServerRepositoryObjectsApi(connection));
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
        }

        public async Task DisposeAsync()
        {
            smtp.Stop();
            await app.StopAsync();
            Directory.Delete(dataFolder, true);
        }

        [Fact]
        public void EmailTaskSendsThroughTheServersSmtpSettingsAndTheRunIsReported()
        {
            var workflow = new ScheduledWorkflow { Name = "Nightly", RunAs = Guid.Parse(securityInfo.ClaimsPrincipal.FindFirst(ClaimTypes.NameIdentifier).Value) };
            workflow.AddTask(new EmailTask { ToEmailAddresses = new[] { "ann@localhost" }, Subject = "Sales", Message = "Hello", SendEmailIfNoReportResults = true, AttachmentOption = EmailTask.AttachmentOptions.DoNothing });
            var resultId = Guid.NewGuid();

            RunWorkflow(workflow, resultId);

            var mail = smtp.ReceivedEmail.Single();
            Assert.Equal("Sales", mail.Headers["Subject"]);
            Assert.Contains("Hello", mail.MessageParts[0].BodyData);
            var result = ServerResult(resultId);
            Assert.Equal((int)WorkflowStatus.Success, (int)result["Status"]);
            Assert.Null((string)result["Tasks"].Single()["ExceptionDetails"]);
        }

        [Fact]
        public void GenerateFileTaskSavesTheEarlierReportResultOnTheServer()
        {
            // The RunReport task's licence check refuses every key here, so the report (wt-run's SQLite sales report) runs
            // through OlapReportRunner directly and its result stands as the earlier task's result.
            RunReportTaskResult reportResult;
            using (var reports = new ReportRunTests())
            {
                var report = reports.SalesReport(true);
                reportResult = new RunReportTaskResult(report, IocContainer.Instance.Get<OlapReportRunner>().RunSync(report, new NullNotifyProgress(), new ThreadCancellationToken()));
                UseWorkerContainer();
            }

            var workflow = new ScheduledWorkflow { Name = "Nightly", RunAs = Guid.Parse(securityInfo.ClaimsPrincipal.FindFirst(ClaimTypes.NameIdentifier).Value) };
            workflow.AddTask(new GenerateFileTask { FileType = GenerationFileType.Json, GenerationOption = GenerationOptions.CombineResultsOneFile, TargetDirectory = "out", GeneratedFileName = "Sales" });
            var resultId = Guid.NewGuid();

            RunWorkflow(workflow, resultId, new WorkflowTaskResultModel { Task = new RunReportTask(), Result = reportResult, DateStarted = DateTime.UtcNow, DateFinished = DateTime.UtcNow });

            string json = File.ReadAllText(Directory.GetFiles(Path.Combine(dataFolder, "files", "out")).Single());
            Assert.Contains("North", json);
            Assert.Contains("30.5", json);
            Assert.Equal((int)WorkflowStatus.Success, (int)ServerResult(resultId)["Status"]);
        }

        private void RunWorkflow(ScheduledWorkflow workflow, Guid resultId, WorkflowTaskResultModel earlierResult = null)
        {
            var runArgs = WorkflowRunArgs.Build(workflow, resultId, "test", DateTime.UtcNow, true, connection, securityInfo, new ThreadCancellationToken());
            if (earlierResult != null)
            {
                earlierResult.ScheduledWorkflowResult = runArgs.WorkflowResult;
                runArgs.WorkflowResult.AddTaskResult(earlierResult);
            }

            new ScheduledWorkflowEngine(IocContainer.Instance.Get<ICurrentDateProvider>(), new WorkerServiceApi(connection), IocContainer.Instance.Get<ILogger<ScheduledWorkflowEngine>>()).RunWorkflow(runArgs);
        }

        private JToken ServerResult(Guid resultId) => JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "workflowresults.json")))[resultId.ToString()];

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
