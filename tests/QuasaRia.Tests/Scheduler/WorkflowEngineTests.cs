using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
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
using QuasaRia.Core.ApiClient.Email;
using QuasaRia.Core.Scheduler.Email;
using QuasaRia.Core.Helpers.Exporting;
using QuasaRia.Core.Reports.Olap.Results;
using MimeKit;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Tests.Engine;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Threading;
using Xunit;

namespace QuasaRia.Tests.Scheduler
{
    /// <summary>
    /// Workflows against the server stand-in, as the WorkerService builds them: refused without a licence (the stand-in
    /// refuses every licence); the mail and file steps their tasks rest on, with e-mail to an in-process SMTP server.
    /// </summary>
    [Collection("IocContainer")]
    public class WorkflowEngineTests : IAsyncLifetime
    {
        private const string Password = ServerStandIn.Password;
        private readonly ServerStandIn server = new ServerStandIn();
        private readonly QuasaRiaServerApiConnection connection = new QuasaRiaServerApiConnection();
        private readonly SimpleSmtpServer smtp = SimpleSmtpServer.Start(ServerStandIn.FreePort());
        private SecurityInfoStub securityInfo;

        public async Task InitializeAsync()
        {
            const string Smtp = "--QuasaRiaServer:SystemSettings:EmailSettings:SmtpBasicAuthSettings:";
            await server.StartAsync(
                "--QuasaRiaServer:SystemSettings:EmailSettings:SendEmailAuthType=SMTPBasicAuth",
                Smtp + "ServerAddress=localhost", Smtp + "Port=" + smtp.Configuration.Port, Smtp + "AnonymousAuthentication=true", Smtp + "FromEmailAddress=scheduler@localhost");
            ApplicationInfo.SetApplicationInfo(new ApplicationInfo(QuasaRiaApplication.WorkerService, "Worker Service", "Worker Service", false, "", null));
            server.Connect(connection);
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
            await server.StopAsync();
        }

        [Fact]
        public void AWorkflowIsRefusedWithoutALicence()
        {
            var workflow = new ScheduledWorkflow { Name = "Nightly", RunAs = Guid.Parse(securityInfo.ClaimsPrincipal.FindFirst(ClaimTypes.NameIdentifier).Value) };
            workflow.AddTask(new EmailTask { ToEmailAddresses = new[] { "ann@localhost" }, Subject = "Sales", Message = "Hello" });

            var error = Assert.Throws<Exception>(() => WorkflowRunArgs.Build(workflow, Guid.NewGuid(), "test", DateTime.UtcNow, true, connection, securityInfo, new ThreadCancellationToken()));

            Assert.Equal("QuasaRia has no valid licence keys set", error.Message);
            Assert.Empty(smtp.ReceivedEmail);
        }

        [Fact]
        public async Task MailGoesOutThroughTheServersSmtpSettings()
        {
            // What the Email task does once a licensed workflow runs it.
            var settings = new EmailSettingsApi(connection).GetEmailSettings().Result;
            var sender = await EmailSenderFactory.CreateAsync(settings);

            sender.SendAsText(new[] { new MailboxAddress("ann@localhost", "ann@localhost") }, Array.Empty<MailboxAddress>(), "Sales", "Hello", Array.Empty<MimePart>());

            var mail = smtp.ReceivedEmail.Single();
            Assert.Equal("Sales", mail.Headers["Subject"]);
            Assert.Contains("Hello", mail.MessageParts[0].BodyData);
        }

        [Fact]
        public void AReportResultIsExportedAndSavedOnTheServer()
        {
            // What the GenerateFile task does with an earlier RunReport task's result (wt-run's SQLite sales report).
            GeneratedFile file;
            using (var reports = new ReportRunTests())
            {
                var report = reports.SalesReport(true);
                var result = IocContainer.Instance.Get<OlapReportRunner>().RunSync(report, new NullNotifyProgress(), new ThreadCancellationToken());
                file = ReportResultToFileHelper.CreateFile(new[] { new ReportResults(report, result) }, GenerationFileType.Json, "Sales");
            }

            Assert.True(new WorkerServiceApi(connection).SaveFileToDisk(file, "out", FileNamingStrategy.ItemName).ResultOk);

            string json = File.ReadAllText(Directory.GetFiles(Path.Combine(server.DataFolder, "files", "out")).Single());
            Assert.Contains("North", json);
            Assert.Contains("30.5", json);
        }

    }
}
