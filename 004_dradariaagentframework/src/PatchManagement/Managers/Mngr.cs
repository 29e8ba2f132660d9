/*
 * Gives patch-management managers shared folder paths and status strings, creates the metadata and
 * archive folders on construction, and provides a monitor lock with a timeout. The two lock
 * objects are static, so every subclass instance contends on the same locks. Callers take them
 * through TimedLock in a using block, which releases the monitor on Dispose.
 */
using System;
using System.IO;
using System.Threading;

namespace dradaria.agent.framework.PatchManagement.Managers
{
    public abstract class Mngr
    {
        internal static readonly string ThirdPartyClassificationUuid = "871a0782-be12-a5c4-c57f-1bd6d9f7144e";
        /// <summary>
        /// Static initializers run in textual order, so this is set before the two paths below
        /// append onto it.
        /// </summary>
        public static readonly string PatchManagementDir = dradaria.agent.framework.util.Utility.GetPatchManagementFolder();
        public static readonly string PatchMetadataDir = PatchManagementDir + @"\metadata\";
        internal static readonly string PatchArchiveDir = PatchManagementDir + @"\archive\";
        internal static readonly string ThirdParty = "Third Party";
        public static readonly string Install = "Install";
        public static readonly string Uninstall = "Uninstall";
        public static readonly string Declined = "Declined";
        public static readonly string NotApproved = "NotApproved";
        public static readonly string Rejected = "Rejected";

        /// <summary>
        /// Reached by subclasses only through the protected properties below.
        /// </summary>
        private static readonly Object ApprovalsLock = new Object();
        private static readonly Object FullApprovalsInProgressLock = new Object();

        protected static Object ApprovalsPadlock
        {
            get { return ApprovalsLock; }
        }

        protected static Object FullApprovalsInProgressPadLock
        {
            get { return FullApprovalsInProgressLock; }
        }

        /// <summary>
        /// Thrown by TimedLock.Lock when the monitor is not entered in time; the lock is then not
        /// held, so there is nothing to dispose.
        /// </summary>
        public class LockTimeoutException : ApplicationException
        {
            public LockTimeoutException() : base("Timeout waiting for lock")
            {
            }
        }
        /// <summary>
        /// Dispose must run exactly once, on the thread that called Lock, because Monitor.Exit
        /// requires the calling thread to own the lock.
        /// </summary>
        public struct TimedLock : IDisposable
        {
            public static TimedLock Lock(object o)
            {
                // The default wait is 600 seconds, which is ten minutes.
                return Lock(o, TimeSpan.FromSeconds(600d));
            }
            public static TimedLock Lock(object o, TimeSpan timeout)
            {
                var timedLock = new TimedLock(o);
                // The struct is built before the wait but returned only on success, so a caller
                // never holds an instance for a lock it does not own.
                if (!Monitor.TryEnter(o, timeout))
                {
                    throw new LockTimeoutException();
                }
                return timedLock;
            }

            private object target;
            private TimedLock(object o)
            {
                target = o;
            }

            public void Dispose()
            {
                Monitor.Exit(target);
            }
        }

        /// <summary>
        /// Each folder is created in its own try block, so a failure on the metadata folder still
        /// lets the archive folder be tried; errors are only logged, so construction always
        /// completes.
        /// </summary>
        protected Mngr()
        {
            try
            {
                if (!Directory.Exists(PatchMetadataDir))
                {
                    Directory.CreateDirectory(PatchMetadataDir);
                }
            }
            catch (Exception ex)
            {
                if (InstallLogger.IsErrorEnabled)
                {
                    InstallLogger.ErrorFormat("Mngr.Mngr => Failed to create directory {0}. {1}", PatchMetadataDir, ex);
                }
            }
            try
            {
                if (!Directory.Exists(PatchArchiveDir))
                {
                    Directory.CreateDirectory(PatchArchiveDir);
                }
            }
            catch (Exception ex)
            {
                if (InstallLogger.IsErrorEnabled)
                {
                    InstallLogger.ErrorFormat("Mngr.Mngr => Failed to create directory {0}. {1}", PatchArchiveDir, ex);
                }
            }
        }

        protected bool Busy;

        /// <summary>
        /// InstallMngr.Instance's Logger; while that instance is itself being constructed (Instance
        /// still null), the Logger of the instance under construction.
        /// </summary>
        private AgentLog InstallLogger
        {
            get { return (this as InstallMngr ?? InstallMngr.Instance).Logger; }
        }
    }
}
