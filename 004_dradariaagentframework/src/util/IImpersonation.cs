/*
 * Managed mirrors of Win32 process-creation, token and Terminal Services session types, for use in
 * platform calls.
 */
using System;
using System.Runtime.InteropServices;

namespace dradaria.agent.framework.util
{
	#region API Functions Declaration

	/// <summary>
	/// C# structs are sequential by default, so these fields must keep the Win32 order and widths;
	/// reordering them would break marshaling.
	/// </summary>
	internal struct PROCESS_INFORMATION
	{
		public IntPtr hProcess;
		public IntPtr hThread;
		public uint dwProcessId;
		public uint dwThreadId;
	}

	internal struct SECURITY_ATTRIBUTES
	{
		/// <summary>
		/// Win32 expects nLength to be set to the structure's size before the call.
		/// </summary>
		public uint nLength;
		public IntPtr lpSecurityDescriptor;
		public bool bInheritHandle;
	}

	internal enum SECURITY_IMPERSONATION_LEVEL
	{
		SecurityAnonymous,
		SecurityIdentification,
		SecurityImpersonation,
		SecurityDelegation
	}

	public struct STARTUPINFO
	{
		/// <summary>
		/// Win32 requires cb to hold this structure's size, for example
		/// Marshal.SizeOf(typeof(STARTUPINFO)).
		/// </summary>
		public uint cb;
		public string lpReserved;
		public string lpDesktop;
		public string lpTitle;
		public uint dwX;
		public uint dwY;
		public uint dwXSize;
		public uint dwYSize;
		public uint dwXCountChars;
		public uint dwYCountChars;
		public uint dwFillAttribute;
		public uint dwFlags;
		public short wShowWindow;
		public short cbReserved2;
		public IntPtr lpReserved2;
		public IntPtr hStdInput;
		public IntPtr hStdOutput;
		public IntPtr hStdError;
	}

	internal enum TOKEN_TYPE
	{
		/// <summary>
		/// Starts at 1 as the Win32 enum does, so TokenImpersonation is 2 and 0 has no member.
		/// </summary>
		TokenPrimary = 1,
		TokenImpersonation
	}

	public enum WTS_CONNECTSTATE_CLASS
	{
		WTSActive,
		WTSConnected,
		WTSConnectQuery,
		WTSShadow,
		WTSDisconnected,
		WTSIdle,
		WTSListen,
		WTSReset,
		WTSDown,
		WTSInit
	}

	/// <summary>
	/// Members are numbered from 0 in the Win32 order. Inserting or moving one would shift every
	/// later value sent to native code.
	/// </summary>
	public enum WTS_INFO_CLASS
	{
		WTSInitialProgram,
		WTSApplicationName,
		WTSWorkingDirectory,
		WTSOEMId,
		WTSSessionId,
		WTSUserName,
		WTSWinStationName,
		WTSDomainName,
		WTSConnectState,
		WTSClientBuildNumber,
		WTSClientName,
		WTSClientDirectory,
		WTSClientProductId,
		WTSClientHardwareId,
		WTSClientAddress,
		WTSClientDisplay,
		WTSClientProtocolType,
		WTSIdleTime,
		WTSLogonTime,
		WTSIncomingBytes,
		WTSOutgoingBytes,
		WTSIncomingFrames,
		WTSOutgoingFrames,
		WTSClientInfo,
		WTSSessionInfo,
		WTSSessionInfoEx,
		WTSConfigInfo,
		WTSValidationInfo,
		WTSSessionAddressV4,
		WTSIsRemoteSession
	}

	public struct WTS_SESSION_INFO
	{
		public int SessionID;
		/// <summary>
		/// Marshaled as an ANSI string pointer, which matches the ANSI form of the native session
		/// info structure.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string pWinStationName;
		public WTS_CONNECTSTATE_CLASS State;
	}

	#endregion
}
