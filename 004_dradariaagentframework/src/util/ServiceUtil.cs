using System;
using System.ServiceProcess;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// A service on this machine through ServiceController.
    /// </summary>
    public static class ServiceUtil
    {
        public static bool IsRunning(string serviceName)
        {
            return RemoteServiceUtil.IsRunning(serviceName, ".");
        }

        public static bool IsDisabled(string serviceName)
        {
            return new ServiceController(serviceName).StartType == ServiceStartMode.Disabled;
        }

        /// <summary>
        /// Stops the service only when it runs; with waitForStop, waits until it reports Stopped
        /// (WaitForStatus throws when the timeout passes first).
        /// </summary>
        public static void StopService(string serviceName, bool waitForStop, TimeSpan timeout)
        {
            ServiceController service = new ServiceController(serviceName);
            if (service.Status == ServiceControllerStatus.Running)
            {
                service.Stop();
            }
            if (waitForStop)
            {
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
        }

        /// <summary>
        /// Starts the service even when it is disabled: a disabled service is set to Manual first.
        /// Only a stopped service is started; with waitForStart, waits until it reports Running.
        /// </summary>
        public static void StartServiceForceSetting(string serviceName, bool waitForStart, TimeSpan timeout)
        {
            ServiceController service = new ServiceController(serviceName);
            if (service.StartType == ServiceStartMode.Disabled)
            {
                service.StartType = ServiceStartMode.Manual;
            }
            RemoteServiceUtil.StartService(serviceName, ".", waitForStart, timeout);
        }

        /// <summary>
        /// A service that is not installed makes QueryServiceExists throw InvalidOperationException.
        /// </summary>
        public static bool ServiceExists(string serviceName)
        {
            try
            {
                return RemoteServiceUtil.QueryServiceExists(serviceName, ".");
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public static string GetServiceImagePath(string serviceName)
        {
            return new ServiceController(serviceName).ImagePath;
        }
    }
}
