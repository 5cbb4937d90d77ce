using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Web.Core.ApplicationInsights;
using QuasaRia.Web.Core.Reports.ReportRunSemaphore;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace QuasaRia.Tests.Web
{
    public class ReportRunSemaphoreTests
    {
        [Fact]
        public async Task AUserRunsNoMoreReportsAtOnceThanTheSettingAllows()
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["ConcurrentUserReportRuns"] = "2" }).Build();
            var semaphore = new ReportRunSemaphore(configuration, NullLogger<ReportRunSemaphore>.Instance);
            var service = new ReportRunSemaphoreService(semaphore, new NoTelemetry(), new SignedInUser(), NullLogger<ReportRunSemaphoreService>.Instance);

            Assert.True(await service.WaitForAvailableSlot(CancellationToken.None));
            Assert.True(await service.WaitForAvailableSlot(CancellationToken.None));
            var third = service.WaitForAvailableSlot(CancellationToken.None);
            await Task.Delay(200);
            Assert.False(third.IsCompleted);

            await service.Release();
            Assert.True(await third);
            Assert.False(await service.WaitForAvailableSlot(new CancellationTokenSource(100).Token));
        }

        private class SignedInUser : AuthenticationStateProvider
        {
            private static readonly ClaimsPrincipal User = new ClaimsPrincipal(new ClaimsIdentity(
                new[] { new Claim(ClaimTypes.NameIdentifier, Guid.NewGuid().ToString()) }, "QuasaRia"));

            public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(new AuthenticationState(User));
        }

        private class NoTelemetry : IEnrichedTelemetryClient
        {
            public IOperationHolder<DependencyTelemetry> StartOperation(string operationName) => null;
            public void TrackEvent(EventTelemetry eventTelemetry) { }
            public void TrackException(Exception e) { }
            public void TrackMetricValue(string metricName, double value) { }
            public void TrackPageView(PageViewTelemetry pageViewTelemetry) { }
        }
    }
}
