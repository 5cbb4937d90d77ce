/*
 * Stamps each telemetry item with application name, code and build, and fills the component
 * version and cloud role name when they are still empty.
 */
using System;
using System.Runtime.CompilerServices;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.RuntimeInfo;

using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace QuasaRia.SharedClientServices.Logging
{
    public class TelemetryInitializer : ITelemetryInitializer
    {
        public void Initialize(ITelemetry telemetry)
        {
            if (telemetry is ISupportProperties telemetryWithProperties)
            {
                // Only items that carry a property bag can take the extra application properties.
                this.Enrich(telemetryWithProperties);
            }

            // Values already set on the item are kept; only an empty version gets the build
            // number.
            if (String.IsNullOrEmpty(telemetry.Context.Component.Version))
            {
                telemetry.Context.Component.Version = ApplicationInfo.Instance.BuildNumber;
            }

            // Role name is the website name from Azure settings in cloud deployments, otherwise
            // the machine name, so items group per site or per host.
            if (String.IsNullOrEmpty(telemetry.Context.Cloud.RoleName))
            {
                if (EnvironmentVars.QuasaRia.IsCloudDeployment())
                {
                    telemetry.Context.Cloud.RoleName = EnvironmentVars.Azure.WebsiteName;
                }
                else
                {
                    telemetry.Context.Cloud.RoleName = System.Environment.MachineName;
                }
            }
        }

        private void Enrich(ISupportProperties telemetryWithProperties)
        {
            // It's safe to add the extra properties in this manner,
            // because the Context properties will only be added
            // if they don't already exist on the telemetry object:
            telemetryWithProperties.AddPropertySafe("AppName", () => ApplicationInfo.Instance.ApplicationName);
            telemetryWithProperties.AddPropertySafe("AppCode", () => ApplicationInfo.Instance.ApplicationCode.ToString());
            telemetryWithProperties.AddPropertySafe("AppVersion", () => ApplicationInfo.Instance.BuildNumber);
        }
    }
}
