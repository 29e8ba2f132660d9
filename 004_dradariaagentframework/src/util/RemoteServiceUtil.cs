/*
 * Starts, checks, enables and disables Windows services by name on a local or remote machine. Each
 * public method builds a new ServiceController for the given service and machine. Status and
 * starting go through ServiceController itself. Reading or changing the start mode passes the
 * controller's native handle to advapi32 QueryServiceConfigW or ChangeServiceConfigW through the
 * two internal helpers. Win32 failures come back as Win32Exception, carrying the error code
 * captured right after the native call.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using log4net;

namespace dradaria.agent.framework.util
{
public class RemoteServiceUtil
{
    /// <summary>
    /// Passed for a numeric argument of ChangeServiceConfigW to keep that part of the configuration
    /// as it is.
    /// </summary>
    private const uint SERVICE_NO_CHANGE = 0xffffffff;
    private const uint SERVICE_QUERY_CONFIG = 0x00000001;
    private const uint SERVICE_CHANGE_CONFIG = 0x00000002;
    private const uint SERVICE_QUERY_STATUS = 0x00000004;
    private const uint SERVICE_ENUMERATE_DEPENDENTS = 0x00000008;
    private const uint SERVICE_START = 0x00000010;
    private const uint SERVICE_STOP = 0x00000020;
    private const uint SERVICE_PAUSE_CONTINUE = 0x00000040;
    private const uint SERVICE_INTERROGATE = 0x00000080;
    private const uint SERVICE_USER_DEFINED_CONTROL = 0x00000100;

    private const uint STANDARD_RIGHTS_REQUIRED = 0xF0000;
    /// <summary>
    /// Standard required rights combined with each of the nine service-specific rights defined
    /// above.
    /// </summary>
    private const uint SERVICE_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG | SERVICE_QUERY_STATUS | SERVICE_ENUMERATE_DEPENDENTS | SERVICE_START | SERVICE_STOP | SERVICE_PAUSE_CONTINUE | SERVICE_INTERROGATE | SERVICE_USER_DEFINED_CONTROL);
    private const uint SERVICE_DISABLED = 0x00000004;
    private const uint SERVICE_AUTO_START = 0x00000002;
    private const uint ERROR_INSUFFICIENT_BUFFER = 122;

    /// <summary>
    /// Mirrors the native QUERY_SERVICE_CONFIGW layout field by field in sequence, so
    /// PtrToStructure can read it straight from the buffer that QueryServiceConfigW fills; the
    /// string fields are pointers into that same buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct QUERY_SERVICE_CONFIG
    {
        [MarshalAs(UnmanagedType.U4)]
        internal ServiceType dwServiceType;
        [MarshalAs(UnmanagedType.U4)]
        internal ServiceStartMode dwStartType;
        internal int dwErrorControl;
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string lpBinaryPathName;
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string lpLoadOrderGroup;
        internal int dwTagId;
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string lpDependencies;
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string lpServiceStartName;
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string lpDisplayName;
    }

    /// <summary>
    /// Takes the controller's SafeHandle directly, so the handle stays alive for the length of the
    /// native call.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool ChangeServiceConfig(
        System.Runtime.InteropServices.SafeHandle hService,
        [MarshalAs(UnmanagedType.U4)]
		ServiceType dwServiceType,
        [MarshalAs(UnmanagedType.U4)]
		ServiceStartMode dwStartType,
        UInt32 dwErrorControl,
        [In, MarshalAs(UnmanagedType.LPWStr)]
		string lpBinaryPathName,
        [In, MarshalAs(UnmanagedType.LPWStr)]
		string lpLoadOrderGroup,
        Int32 lpdwTagId,
        [In, MarshalAs(UnmanagedType.LPWStr)]
		string lpDependencies,
        [In, MarshalAs(UnmanagedType.LPWStr)]
		string lpServiceStartName,
        [In, MarshalAs(UnmanagedType.LPWStr)]
		string lpPassword,
        [In, MarshalAs(UnmanagedType.LPWStr)]
		string lpDisplayName);

    /// <summary>
    /// Called twice by GetServiceStartMode: first with no buffer to learn the size, then with a
    /// buffer of that size.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfigW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool QueryServiceConfig(
        System.Runtime.InteropServices.SafeHandle hService,
        IntPtr lpServiceConfig,
        int cbBufSize,
        out int pcbBytesNeeded);

    /// <summary>
    /// Calls Start only when the service is Stopped; a service in any other state is left alone.
    /// When waitForStart is true the call blocks until the service reports Running, and
    /// WaitForStatus throws a timeout exception if the timeout passes first.
    /// </summary>
    public static void StartService(string serviceName, string remoteDevice, bool waitForStart, TimeSpan timeout)
    {

        ServiceController service = new ServiceController(serviceName, remoteDevice);

        if (service.Status == ServiceControllerStatus.Stopped)
        {
            service.Start();
        }

        if (waitForStart)
        {
            // A Paused service is not started by the step above, so this wait runs to the timeout
            // unless something else brings it to Running.
            service.WaitForStatus(ServiceControllerStatus.Running, timeout);
        }
    }

    public static bool IsRunning(string serviceName, string remoteDevice)
    {
        ServiceController service = new ServiceController(serviceName, remoteDevice);
        // Any state other than Running, including StartPending, gives false.
        return service.Status == ServiceControllerStatus.Running;
    }

    public static bool IsDisabled(string serviceName, string remoteDevice)
    {
        ServiceController service = new ServiceController(serviceName, remoteDevice);
        // The start type is read through the native query in GetServiceStartMode, not from
        // ServiceController.
        return ServiceStartMode.Disabled == GetServiceStartMode(service);
    }

    public static void EnableService(string serviceName, string remoteDevice)
    {
        ServiceController service = new ServiceController(serviceName, remoteDevice);
        // ServiceStartMode.Automatic has value 2, the same as SERVICE_AUTO_START in the native
        // API.
        SetServiceStartupMode(service, ServiceStartMode.Automatic);
    }

    public static void DisableService(string serviceName, string remoteDevice)
    {
        ServiceController service = new ServiceController(serviceName, remoteDevice);
        SetServiceStartupMode(service, ServiceStartMode.Disabled);
    }

    public static ServiceStartMode QueryServiceStartMode(string serviceName, string remoteDevice)
    {
        ServiceController service = new ServiceController(serviceName, remoteDevice);
        return GetServiceStartMode(service);
    }

    public static bool QueryServiceExists(string serviceName, string remoteDevice)
    {
        ServiceController service = new ServiceController(serviceName, remoteDevice);
        // Reading Status makes ServiceController query the service, which throws
        // InvalidOperationException when it cannot be found; callers therefore get true or an
        // exception, never false.
        var status = service.Status;
        return true;
    }

    internal static ServiceStartMode GetServiceStartMode(ServiceController controller)
    {
        if (controller == null)
        {
            throw new ArgumentNullException("controller parameter null");
        }

        int bytesNeeded = 0;
        // A zero-size call with a null buffer is expected to fail and report in bytesNeeded how
        // many bytes the configuration and its strings take.
        bool success = QueryServiceConfig(controller.ServiceHandle, IntPtr.Zero, 0, out bytesNeeded);
        // Read straight after the call because SetLastError captures the code only until another
        // P/Invoke call replaces it.
        int lastError = Marshal.GetLastWin32Error();

        // Only ERROR_INSUFFICIENT_BUFFER (122) leads on to the second query; any other code, such
        // as access denied, goes to the else branch and throws.
        if (lastError == ERROR_INSUFFICIENT_BUFFER)
        {
            IntPtr serviceConfigPAdditionalInformation = IntPtr.Zero;
            try
            {
                // bytesNeeded covers the struct plus the strings it points to, so the second call
                // can fill the buffer in one pass.
                serviceConfigPAdditionalInformation = Marshal.AllocCoTaskMem(bytesNeeded);
                success = QueryServiceConfig(controller.ServiceHandle, serviceConfigPAdditionalInformation, bytesNeeded, out bytesNeeded);
                if (success)
                {
                    // The LPWStr fields are copied into managed strings here, so freeing the
                    // buffer in finally leaves the returned value intact.
                    QUERY_SERVICE_CONFIG fullServiceConfig = (QUERY_SERVICE_CONFIG)Marshal.PtrToStructure(serviceConfigPAdditionalInformation, typeof(QUERY_SERVICE_CONFIG));
                    return fullServiceConfig.dwStartType;
                }
                else
                {
                    lastError = Marshal.GetLastWin32Error();
                    throw new System.ComponentModel.Win32Exception(lastError, "QueryServiceConfig failed");
                }
            }
            finally
            {
                // FreeCoTaskMem ignores IntPtr.Zero, so this needs no check when AllocCoTaskMem
                // threw before assigning.
                Marshal.FreeCoTaskMem(serviceConfigPAdditionalInformation);
            }
        }
        else
        {
            throw new System.ComponentModel.Win32Exception(lastError, "QueryServiceConfig failed");
        }
    }

    internal static void SetServiceStartupMode(ServiceController controller, ServiceStartMode mode)
    {
        if (controller == null)
        {
            throw new ArgumentNullException("controller parameter null");
        }

        // Only the start mode changes. Service type and error control stay unchanged, and the
        // null strings leave path, group, dependencies, account, password and display name as
        // they are.
        bool success = ChangeServiceConfig(
            controller.ServiceHandle,
            unchecked((ServiceType)SERVICE_NO_CHANGE),
            mode,
            SERVICE_NO_CHANGE,
            null,
            null,
            0,
            null,
            null,
            null,
            null);

        if (!success)
        {
            // The Win32Exception built from only the code takes its message text from the system.
            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
}
