/*
 * Calls the native imrsdk.dll through P/Invoke to manage clients and IDER sessions, and turns its
 * IMRResult codes into booleans, ids or logged text. The public wrappers follow a session
 * lifecycle: IMRInitialize, AddClient to obtain a client id, IDERConnect, SetDeviceStateToEnabled
 * or SetDeviceStateToDisabled, IDERDisconnect, RemoveClient, and finally IMRClose. Client ids are
 * owned by the native library, and the class holds no state apart from its logger. The public
 * wrappers other than GetErrorString and the two public extern declarations catch exceptions and
 * log them as warnings. Instead of throwing, they return false, IMR_RES_ERROR or uint.MaxValue to
 * signal failure.
 */
using System;
using System.Runtime.InteropServices;
using log4net;
using System.IO;

namespace dradaria.agent.framework.util
{
  public class IDERWrapper
  {
    /// <summary>
    /// Shared by all static methods. Native error codes are mostly logged at Info, while exceptions
    /// and SetDeviceState failures are logged at Warn.
    /// </summary>
    private static readonly AgentLog m_log = new AgentLog(LogManager.GetLogger(typeof(IDERWrapper)));
    
    #region IMR Enums and Structs

    /// <summary>
    /// These int values are written directly into the command bytes built by SetDeviceState, so
    /// they must match the numbers the native library reads.
    /// </summary>
    enum RedirectOperations
    {
      IDER_ENABLE = 0,
      IDER_DISABLE = 1,
      IDER_NOP = 2
    }

    /// <summary>
    /// SetDeviceState sends IDER_SET_IMMEDIATELY as the third int of every command.
    /// </summary>
    enum RedirectState
    {
      IDER_SET_ONRESET = 0,
      IDER_SET_GRACEFULLY = 1,
      IDER_SET_IMMEDIATELY = 2
    }

    /// <summary>
    /// AddClient always passes CLI_TCP. The numbering starts at 1, not 0.
    /// </summary>
    private enum IMRClientType
    {
      CLI_TCP = 1,
      CLI_TLS = 2
    }

    /// <summary>
    /// The values are implicit and count up from 0 (IMR_RES_OK) in declaration order. Inserting or
    /// reordering members would shift every later value away from the numbers the native library
    /// returns. IMR_RES_COUNT comes last and equals 33.
    /// </summary>
    public enum IMRResult
    {
      IMR_RES_OK,
      IMR_RES_ERROR,
      IMR_RES_INVALID_PARAMETER,
      IMR_RES_NOT_INITIALIZED,
      IMR_RES_ALREADY_INITIALIZED,
      IMR_RES_MEMALLOC_FAILED,
      IMR_RES_UNSUPPORTED,
      IMR_RES_CLIENT_NOT_FOUND,
      IMR_RES_DUPLICATE_CLIENT,
      IMR_RES_CLIENT_NOT_ACTIVE,
      IMR_RES_CLIENT_ACTIVE,
      IMR_RES_SESSION_ALREADY_OPEN,
      IMR_RES_SESSION_CLOSED,
      IMR_RES_SOCKET_ERROR,
      IMR_RES_UNKNOWN_PROTOCOL,
      IMR_RES_PROTOCOL_ALREADY_REGISTERED,
      IMR_RES_PENDING,
      IMR_RES_UNEXPECTED_PACKET,
      IMR_RES_TIMEOUT,
      IMR_RES_CORRUPT_PACKET,
      IMR_RES_OS_ERROR,
      IMR_RES_IDER_VERSION_NOT_SUPPORTED,
      IMR_RES_IDER_COMMAND_RUNNING,
      IMR_RES_STORAGE_FAILURE,
      IMR_RES_UNKNOWN,
      IMR_RES_AUTH_FAILED,
      IMR_RES_CLIENT_TYPE_UNKNOWN,
      IMR_RES_CLIENT_BUSY,
      IMR_RES_CLIENT_UNSUPPORTED,
      IMR_RES_CLIENT_ERROR,
      IMR_RES_NOT_ENOUGH_SPACE,
      IMR_RES_SESSION_LOOPBACK,
      IMR_RES_TLS_CONNECTION_FAILED,
      IMR_RES_COUNT
    }

    #endregion IMR Enums and Structs

    #region DLL Wrappers

    /// <summary>
    /// Only IMR_Init and IMR_GetErrorStringLen declare Cdecl; the remaining imports use the default
    /// calling convention of DllImport.
    /// </summary>
    [DllImport("imrsdk.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IMRResult IMR_Init(IntPtr versionInfo, [MarshalAs(UnmanagedType.LPStr)]string iniFilePath);

    [DllImport("imrsdk.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IMRResult IMR_GetErrorStringLen(IMRResult res, out int len);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_Close();

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_GetErrorString(IMRResult res, IntPtr errorString);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_SetCertificateInfo([MarshalAs(UnmanagedType.LPStr)] string root_cert,
                                         [MarshalAs(UnmanagedType.LPStr)] string private_cert,
                                         [MarshalAs(UnmanagedType.LPStr)] string cert_pass);

    /// <summary>
    /// guid is marshalled as a byte array. AddClient passes the 16 bytes of a new Guid and receives
    /// the native id through clientId.
    /// </summary>
    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_AddClient(IMRClientType type,
                               [MarshalAs(UnmanagedType.LPStr)] string ip,
                               byte[] guid, out uint clientId);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_RemoveClient(uint clientId);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_RemoveAllClients();

    /// <summary>
    /// GetClientList calls this twice: first with IntPtr.Zero to learn the count, then with a
    /// buffer of that many uints.
    /// </summary>
    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_GetAllClients(IntPtr client_list, out int list_size);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_GetClientInfo(uint clientId, IntPtr info);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_IDEROpenTCPSession(uint clientId,
                                          byte[] sessionparams,
                                          byte[] touts,
                                          [MarshalAs(UnmanagedType.LPStr)] string drive0,
                                          [MarshalAs(UnmanagedType.LPStr)] string drive1);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_IDERCloseSession(uint clientId);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_IDERClientFeatureSupported(uint clientId, IntPtr supportedfeatures);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_IDERGetDeviceState(uint clientId, IntPtr state);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_IDERSetDeviceState(uint clientId, byte[] IDERDeviceCmd, IntPtr IDERDeviceResult);

    [DllImport("imrsdk.dll")]
    private static extern IMRResult IMR_IDERGetSessionStatistics(uint clientId, IntPtr IDERStatistics);

    #endregion DLL Wrappers

    #region Private Helper Functions

    /// <summary>
    /// Uses a two-step lookup. It asks the library for the string length, allocates that many bytes
    /// of unmanaged memory, lets the library fill them, then reads len - 1 ANSI characters, so the
    /// last byte of the reported length is not copied. If either native call fails it logs at Info
    /// and returns an empty string. Callers embed the result straight into their own log lines.
    /// </summary>
    public static string GetErrorString(IMRResult error)
    {
      // First, find the length of the error string
      int len = 0;
      IMRResult res = IMR_GetErrorStringLen(error, out len);
      if (res != IMRResult.IMR_RES_OK)
      {
        m_log.Info("IMR_GetErrorStringLen() returned error " + res);
        return "";
      }

      // Allocate a buffer large enough the hold the error string
      IntPtr errorBuffer = Marshal.AllocHGlobal(len);
      res = IMR_GetErrorString(error, errorBuffer);
      if (res != IMRResult.IMR_RES_OK)
      {
        m_log.Info("IMR_GetErrorString() returned error " + res);
        return "";
      }

      // Get the error string
      string errorString = Marshal.PtrToStringAnsi(errorBuffer, len - 1);
      Marshal.FreeHGlobal(errorBuffer);

      return errorString;
    }

    /// <summary>
    /// Returns the ids of all clients registered in the native library, or null when a native call
    /// fails or an exception occurs. Example: if the first call reports listSize 3, a 12-byte
    /// buffer is allocated and three 4-byte values are read at offsets 0, 4 and 8.
    /// </summary>
    private static uint[] GetClientList()
    {
      uint[] clientIds = null;
      try
      {
        int listSize;
        IMRResult res = IMR_GetAllClients(IntPtr.Zero, out listSize);
        if (res != IMRResult.IMR_RES_OK)
        {
          m_log.Info("IMR_GetAllClients() returned error " + res + ": " + GetErrorString(res));
          return null;
        }

        IntPtr list = Marshal.AllocHGlobal(sizeof(uint) * listSize);
        res = IMR_GetAllClients(list, out listSize);
        if (res != IMRResult.IMR_RES_OK)
        {
          m_log.Info("IMR_GetAllClients() returned error " + res + ": " + GetErrorString(res));
          Marshal.FreeHGlobal(list);
          return null;
        }

        // The array is sized from the count returned by the second call, which is the call that
        // filled the buffer.
        clientIds = new uint[listSize];
        for (int i = 0; i < listSize; i++)
        {
          clientIds[i] = (uint)Marshal.ReadInt32(list, i * sizeof(uint));
        }
        Marshal.FreeHGlobal(list);
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("GetClientList: exception caught: {0}", ex.Message);
      }

      return clientIds;
    }

    /// <summary>
    /// Reads a client's info record into a buffer of 4 + 128 + 16 = 148 bytes and extracts the name
    /// text. It returns an empty string when the native call fails. It returns null when an
    /// exception is caught, for example when no NUL occurs in the text that is read, so IndexOf
    /// yields -1 and Substring throws.
    /// </summary>
    private static string GetClientFQDN(uint clientId)
    {
      string FQDN = null;
      try
      {
        // Allocate a buffer large enough the hold the client info
        IntPtr buffer = Marshal.AllocHGlobal(sizeof(int) + 128 + sizeof(uint) * 4);
        IMRResult res = IMR_GetClientInfo(clientId, buffer);
        if (res != IMRResult.IMR_RES_OK)
        {
          m_log.Info("IMR_GetClientInfo() returned error " + res + ": " + GetErrorString(res));
          return "";
        }

        int ip = Marshal.ReadInt32(buffer, 0);

        // Get the device name
        FQDN = Marshal.PtrToStringAnsi(buffer, 132);

        FQDN = FQDN.Substring(4); // Move past size bytes
        FQDN = FQDN.Substring(0, FQDN.IndexOf("\0")); // Truncate at last byte

        Marshal.FreeHGlobal(buffer);
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("GetClientFQDN: exception caught: {0}", ex.Message);
        FQDN = null;
      }

      return FQDN;
    }

    #endregion Private Helper Functions

    #region Public DLL Wrappers

    /// <summary>
    /// Initializes the native library with a zero version pointer and an empty ini path. Both
    /// IMR_RES_OK and IMR_RES_ALREADY_INITIALIZED count as success, so a repeated call that the
    /// library answers with ALREADY_INITIALIZED still returns true.
    /// </summary>
    public static bool IMRInitialize()
    {
      bool ret = false;
      try
      {
        string iniFile = string.Empty;

        IMRResult res = IMR_Init(new IntPtr(0), iniFile);
        switch (res)
        {
          case IMRResult.IMR_RES_OK:
          case IMRResult.IMR_RES_ALREADY_INITIALIZED:
            ret = true;
            break;
          default:
            m_log.Info("IMR_Init() returned error " + res + ": " + GetErrorString(res));
            break;
        }
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("IMR_Init: exception caught: {0}", ex.Message);
      }

      return ret;
    }

    /// <summary>
    /// Always returns true. IMR_RES_NOT_INITIALIZED is treated like success, so closing an
    /// uninitialized library logs nothing, while other codes and exceptions are only logged.
    /// </summary>
    public static bool IMRClose()
    {
      try
      {
        IMRResult res = IMR_Close();
        switch (res)
        {
          case IMRResult.IMR_RES_OK:
          case IMRResult.IMR_RES_NOT_INITIALIZED:
            break;
          default:
            m_log.Info("IMR_Close() returned error " + res + ": " + GetErrorString(res));
            break;
        }
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("IMRClose: exception caught: {0}", ex.Message);
      }
      return true;
    }

    /// <summary>
    /// Registers deviceFQDN as a TCP client under a new random GUID and returns the native client
    /// id, or uint.MaxValue on failure. When the library answers IMR_RES_DUPLICATE_CLIENT, the
    /// method searches the registered clients for one whose name matches deviceFQDN, so a repeated
    /// call for the same host returns the id that host already has.
    /// </summary>
    public static uint AddClient(string deviceFQDN)
    {
      IMRClientType type = IMRClientType.CLI_TCP;
      // uint.MaxValue is the value returned when registration fails or an exception is caught.
      uint clientId = uint.MaxValue;
      try
      {

        Guid myGuid = Guid.NewGuid();
        IMRResult res = IMR_AddClient(type, deviceFQDN, myGuid.ToByteArray(), out clientId);
        if (res != IMRResult.IMR_RES_OK)
        {
          if (res == IMRResult.IMR_RES_DUPLICATE_CLIENT)
          {
            uint[] clientIds = GetClientList();
            foreach (uint item in clientIds)
            {
              string itemFQDN = GetClientFQDN(item);
              // The comparison ignores case, so a client stored as "HOST1" matches a request for
              // "host1".
              if (string.Compare(itemFQDN, deviceFQDN, true) == 0)
              {
                clientId = item;
                break;
              }
            }
          }
          else
          {
            m_log.Info("IMR_AddClient() returned error " + res + ": " + GetErrorString(res));
            clientId = uint.MaxValue;
          }
        }
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("AddClient: exception caught: {0}", ex.Message);
        clientId = uint.MaxValue;
      }
      return clientId;
    }

    /// <summary>
    /// The native result is not checked. Only exceptions, such as the DLL failing to load, reach
    /// the log.
    /// </summary>
    public static void RemoveClient(uint clientId)
    {
      try
      {
        IMR_RemoveClient(clientId);
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("RemoveClient: exception caught: {0}", ex.Message);
      }
    }

    #endregion

    #region Private Functions

   /// <summary>
   /// Builds a 16-byte command of four ints in the machine's byte order (BitConverter): operation,
   /// 0, IDER_SET_IMMEDIATELY and 0. It passes this command with an 8-byte result buffer. On a
   /// little-endian machine, IDER_DISABLE becomes 01 00 00 00, 00 00 00 00, 02 00 00 00, 00 00 00
   /// 00. Success requires both IMR_RES_OK and a first result int of 1.
   /// </summary>
   private static bool SetDeviceState(uint clientId, RedirectOperations operation)
   {
     bool ret = false;
     using (MemoryStream IDERDeviceCmd = new MemoryStream())
      {
        IDERDeviceCmd.Write(BitConverter.GetBytes((int)operation), 0, 4);
        IDERDeviceCmd.Write(BitConverter.GetBytes((int)0), 0, 4);
        IDERDeviceCmd.Write(BitConverter.GetBytes((int)RedirectState.IDER_SET_IMMEDIATELY), 0, 4);
        IDERDeviceCmd.Write(BitConverter.GetBytes((int)0), 0, 4);
        byte[] deviceParams = IDERDeviceCmd.ToArray();

        IntPtr result = Marshal.AllocHGlobal(2 * sizeof(int));
        IMRResult res = IMR_IDERSetDeviceState(clientId, deviceParams, result);
        // The state is read and the buffer freed before res is checked, so the unmanaged memory is
        // released on both the success and error paths.
        int state = Marshal.ReadInt32(result, 0);
        Marshal.FreeHGlobal(result);

        if (res != IMRResult.IMR_RES_OK)
        {
          m_log.Warn("IMR_IDERSetDeviceState() returned error " + res + ": " + GetErrorString(res));
        }
        else if (state != 1)
        {
          m_log.Warn("IMR_IDERSetDeviceState() not successfully done");
        }

        ret = (res == IMRResult.IMR_RES_OK) && (state == 1);
      }
      return ret;
    }

    #endregion

    #region Public IMR functions

    /// <summary>
    /// Opens an IDER TCP session with drive0 and drive1. Credentials go into a 256-byte block, with
    /// the username's Encoding.Default bytes at offset 0 and the password's at offset 128; unused
    /// bytes stay zero. The timeouts are three 16-bit values: 10000, 5000, and the caller's timeout
    /// cast to ushort, so 70000 becomes 4464. Returns the native result, or IMR_RES_ERROR when an
    /// exception such as a null username stops the call.
    /// </summary>
    public static IMRResult IDERConnect(uint clientId, string username, string password, string drive0, string drive1, int timeout)
    {
      IMRResult ret = IMRResult.IMR_RES_ERROR;
      try
      {
        byte[] credentials = new byte[256];
        System.Text.Encoding.Default.GetBytes(username, 0, username.Length, credentials, 0);
        System.Text.Encoding.Default.GetBytes(password, 0, password.Length, credentials, 128);

        MemoryStream tout = new MemoryStream();
        tout.Write(BitConverter.GetBytes((ushort)10000), 0, 2);
        tout.Write(BitConverter.GetBytes((ushort)5000), 0, 2);
        tout.Write(BitConverter.GetBytes((ushort)timeout), 0, 2);
        byte[] touts = tout.ToArray();
        tout.Close();

        ret = IMR_IDEROpenTCPSession(clientId, credentials, touts, drive0, drive1);
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("IDERConnect: exception caught: {0}", ex.Message);
      }
      return ret;
    }

    /// <summary>
    /// Returns the native close result unchanged. IMR_RES_ERROR is returned only when an exception
    /// prevents the call.
    /// </summary>
    public static IMRResult IDERDisconnect(uint clientId)
    {
      IMRResult ret = IMRResult.IMR_RES_ERROR;
      try
      {
        ret = IMR_IDERCloseSession(clientId);
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("IDERDisconnect: exception caught: {0}", ex.Message);
      }
      return ret;
    }

    /// <summary>
    /// SetDeviceState has no exception handler of its own, so this wrapper turns any exception it
    /// throws into false.
    /// </summary>
    public static bool SetDeviceStateToEnabled(uint clientId)
    {
      bool ret = false;
      try
      {
        ret = SetDeviceState(clientId, RedirectOperations.IDER_ENABLE);
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("SetDeviceStateToEnabled: exception caught: {0}", ex.Message);
      }
      return ret;
    }

    /// <summary>
    /// Same exception handling as SetDeviceStateToEnabled, but sends IDER_DISABLE.
    /// </summary>
    public static bool SetDeviceStateToDisabled(uint clientId)
    {
      bool ret = false;
      try
      {
        ret = SetDeviceState(clientId, RedirectOperations.IDER_DISABLE);
      }
      catch (Exception ex)
      {
        m_log.WarnFormat("SetDeviceStateToDisabled: exception caught: {0}", ex.Message);
      }
      return ret;
    }

    #endregion Public IMR functions
  }
}
