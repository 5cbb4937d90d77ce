using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using netDumbster.smtp;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.ApiClient.DimensionSecurity;
using QuasaRia.Core.ApiClient.Folders;
using QuasaRia.Core.ApiClient.Licencing;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.ApiClient.Models.Security.Authentication;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.Applications;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Dates;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto;
using QuasaRia.Core.Helpers.Licencing;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Scheduler;
using QuasaRia.Core.Scheduler.ClassMapping;
using QuasaRia.Core.Scheduler.Models.Results;
using QuasaRia.Core.Scheduler.Tasks;
using QuasaRia.Core.Scheduler.Tasks.Api;
using QuasaRia.Core.Scheduler.Tasks.Email;
using QuasaRia.Core.Scheduler.Tasks.Files;
using QuasaRia.Core.Scheduler.Tasks.Reports;
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Threading;
using QuasaRia.Tests.Engine;
using Xunit;

namespace QuasaRia.Tests.Scheduler
{
    /// <summary>
    /// Workflows against the server stand-in, as the WorkerService runs them: refused without a licence (the stand-in
    /// refuses every licence), and run by ScheduledWorkflowEngine from behind that check, e-mail going to an in-process SMTP server.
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

        /// <summary>
        /// Saves the Sales report and runs a workflow of the tasks made for its id. Behind the licence check: the arguments
        /// WorkflowRunArgs.Build makes once the server's keys licence the Sales module ("SA"). Returns the run's result id.
        /// </summary>
        private Guid RunLicensedSalesWorkflow(Func<Guid, WorkflowTask[]> tasks)
        {
            using var reports = new ReportRunTests(services => services.AddTransient<IExcelApplication, NonVstoExcelApplication>().AddSingleton<ICurrentDateProvider, CurrentDateProvider>()
                .AddSingleton(new MappingsBuilder().AddProfile<QuasaRia.Core.Engine.ClassMappings>().AddProfile<QuasaRia.Core.ApiClient.Models.ClassMappings>().AddProfile<SchedulerClassMappings>().Build()));
            var report = reports.SalesReport(true);
            report.Name = "Sales";
            Assert.True(new QuasaRiaServerRepositoryObjectsApi(connection).Save(new QuasaRiaServerFolderApi(connection).GetSpecialFolder(FolderType.Root).Result.Id.ToString(), report).ResultOk);
            var workflow = new ScheduledWorkflow { Name = "Nightly", RunAs = Guid.Parse(securityInfo.ClaimsPrincipal.FindFirst(ClaimTypes.NameIdentifier).Value) };
            foreach (var task in tasks(report.Id))
            {
                workflow.AddTask(task);
            }

            var licence = new LicenceChecker(new string[0], DateTime.UtcNow);
            ((Dictionary<string, int>)typeof(LicenceChecker).GetField("productFeatures", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(licence))["SA"] = 0;
            var resultId = Guid.NewGuid();
            var runArgs = (WorkflowRunArgs)Activator.CreateInstance(typeof(WorkflowRunArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[]
            {
                new WorkflowResultModel(resultId, workflow, "test", DateTime.UtcNow, true), DateTime.UtcNow, workflow.RunAs, new DimensionSecurityItem[0], licence, connection, securityInfo, new ThreadCancellationToken()
            }, null);
            new ScheduledWorkflowEngine(IocContainer.Instance.Get<ICurrentDateProvider>(), new WorkerServiceApi(connection), IocContainer.Instance.Get<ILogger<ScheduledWorkflowEngine>>()).RunWorkflow(runArgs);
            return resultId;
        }

        [Fact]
        public void ALicensedWorkflowRunsTheReportSavesItsWorkbookAndMailsIt()
        {
            var resultId = RunLicensedSalesWorkflow(reportId => new WorkflowTask[]
            {
                new RunReportTask { ReportId = reportId },
                new GenerateFileTask { TargetDirectory = "out", GeneratedFileName = "Sales" },
                new EmailTask { ToEmailAddresses = new[] { "ann@localhost" }, Subject = "Sales", Message = "Hello" }
            });

            var result = JObject.Parse(File.ReadAllText(Path.Combine(server.DataFolder, "workflowresults.json")))[resultId.ToString()];
            Assert.Equal(new string[3], result["Tasks"].Select(t => (string)t["ExceptionDetails"]));
            using var workbook = new XLWorkbook(Directory.GetFiles(Path.Combine(server.DataFolder, "files", "out")).Single());
            var cells = workbook.Worksheet("Sales").RangeUsed();
            Assert.Equal("A1:B3", cells.RangeAddress.ToString());
            Assert.Equal(new[] { "Region|Amount", "North|30.5", "South|7" }, cells.Rows().Select(r => string.Join("|", r.Cells().Select(c => c.GetString()))));
            var mail = smtp.ReceivedEmail.Single();
            Assert.Equal("Sales", mail.Headers["Subject"]);
            Assert.Contains("Hello", mail.MessageParts[0].BodyData);
        }

        [Fact]
        public void AnApiCallTaskPostsWithoutABody()
        {
            var post = new ApiCallTask { Uri = server.Url + "/Api/Authentication/ReleaseLicence", HttpMethod = HttpMethodType.Post };
            post.Headers.AddHeader("Authorization", "Bearer " + connection.ApiCredentials.AccessToken);

            Assert.True(((ApiCallTaskResult)post.Execute(null)).HttpResponseMessage.IsSuccessStatusCode);
        }

        [Fact]
        public void AnEarlierTaskThatMayFailAndFailedLeavesTheReportToMail()
        {
            RunLicensedSalesWorkflow(reportId => new WorkflowTask[]
            {
                new ApiCallTask { Uri = "http://127.0.0.1:1/", ContinueOnError = true },
                new RunReportTask { ReportId = reportId },
                new EmailTask { ToEmailAddresses = new[] { "ann@localhost" }, Subject = "Sales", Message = "Hello" }
            });

            Assert.Equal("Sales", smtp.ReceivedEmail.Single().Headers["Subject"]);
        }
    }
}
