/*
 * Turns an application value into the device-tracking app type: the reader web app becomes a web
 * client, three Windows desktop apps share the Windows app type, and any other value throws.
 */
using System;
using QuasaRia.Core.Applications;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;

namespace QuasaRia.Core.Licencing
{
    public static class DeviceTrackingAppTypeHelper
    {
        /// <summary>
        /// Only apps that need a licence check are mapped; any other value throws.
        /// </summary>
        public static DeviceTrackingAppType MapToDeviceTrackingAppType(QuasaRiaApplication quasaRiaApplication)
        {
            switch (quasaRiaApplication)
            {
                case QuasaRiaApplication.ReaderWebApp:
                    return DeviceTrackingAppType.WebClient;
                // These three fall through to one result, so the tracking type cannot tell them
                // apart.
                case QuasaRiaApplication.WindowsFormsReader:
                case QuasaRiaApplication.WindowsWorkbench:
                case QuasaRiaApplication.WindowsTaskRunner:
                    return DeviceTrackingAppType.WindowsApp;          
                // An integer cast to the enum that names no member also lands here and throws.
                default:
                    throw new NotImplementedException("UserTrackingAppType should only be used when the App Requires a LicenceCheck.");
            }
        }
    }
}
