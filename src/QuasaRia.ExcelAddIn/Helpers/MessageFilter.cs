using System;
using System.Runtime.InteropServices;

namespace QuasaRia.Excel.AddIn.Helpers
{
    /// <summary>
    /// COM message filter that makes rejected calls from this thread retry instead of failing
    /// straight away while the host is busy.
    /// </summary>
    public class MessageFilter : IOleMessageFilter
    {
        [DllImport("Ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

        /// <summary>
        /// Enables the COM message filter.
        /// </summary>
        public static void Register()
        {
            var newFilter = new MessageFilter();
            IOleMessageFilter oldFilter = null;
            // The filter stays active for the calling thread until Revoke; the previous filter is
            // discarded, not restored.
            CoRegisterMessageFilter(newFilter, out oldFilter);
        }

        /// <summary>
        /// Disables the COM message filter.
        /// </summary>
        public static void Revoke()
        {
            IOleMessageFilter oldFilter = null;
            CoRegisterMessageFilter(null, out oldFilter);
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            //Return the flag SERVERCALL_ISHANDLED.
            return 0;
        }

        /// <summary>
        /// A return value from 0 up to 99 means retry after that many milliseconds; -1 cancels the
        /// call and the caller gets the rejection error.
        /// </summary>
        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // Thread call was rejected, so try again.
            if (dwRejectType == 2)
                // flag = SERVERCALL_RETRYLATER.
                return 99;
            // Too busy; cancel call.
            return -1;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            //Return the flag PENDINGMSG_WAITDEFPROCESS.
            return 2;
        }
    }
}
