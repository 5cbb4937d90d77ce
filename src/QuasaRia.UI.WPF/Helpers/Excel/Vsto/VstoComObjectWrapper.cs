/*
 * Base class for the Excel wrappers that provides a retry loop for Excel calls that fail with
 * COMException.
 */
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace QuasaRia.UI.WPF.Helpers.Excel.Vsto
{
    public class VstoComObjectWrapper
    {
        //Excel seems to throw a COMException from time to time if it is busy.  Let's retry an action with a
        //little sleep in between.
        protected void TryExcelOperation<T>(Action action, string exceptionLogMessage, int maxRetries = 25, bool failQuietly = false)
        {
            // Success ends the loop by setting numTries to maxRetries. Each COMException sleeps
            // 100 ms, so the default of 25 tries waits about 2.5 s before rethrowing, or before
            // returning silently when failQuietly is set. A warning is logged only when the
            // message differs from the previous one. A maxRetries of zero or less never runs the
            // action, and other exception types propagate immediately.
            int numTries = 0;
            Exception lastCaughtException = null;
            while (numTries < maxRetries)
            {
                try
                {
                    action();
                    numTries = maxRetries;
                }
                catch (COMException e)
                {
                    if (e.Message != lastCaughtException?.Message)
                        IocContainer.Instance.Get<IOldLogger>().Warn<T>(exceptionLogMessage, e);
                    lastCaughtException = e;
                    Thread.Sleep(100);
                    numTries++;
                    if (numTries == maxRetries)
                    {
                        if (failQuietly)
                            break;
                        throw;
                    }
                }
            }
        }
    }
}
