using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;

namespace dradaria.agent.framework.util
{
public class RegistryUtil
{
	
	// If the function fails, the return value is a nonzero error code.
	private const int ERROR_NONE = 0;

    // This key flag is only valid on 64-bit Windows.  32-bit Windows will return an
    // error if this flag is set on the key!
    private const int KEY_WOW64_64KEY = 0x0100;
    private const int KEY_READ = 0x20019;
    private const int KEY_ALL_ACCESS = 0xF003F;


    private const int REG_OPTION_NON_VOLATILE = 0x0;

    /// <summary>Enumration of predefined Windows System Registry Keys.</summary>
    public enum Hive : uint
    {
        HKEY_NULL = 0x00000000,
        HKEY_CLASSES_ROOT = 0x80000000,
        HKEY_CURRENT_USER = 0x80000001,
        //Computer\HKEY_CURRENT_USER
        HKEY_LOCAL_MACHINE = 0x80000002,
        //Computer\HKEY_LOCAL_MACHINE
        HKEY_USERS = 0x80000003,
        HKEY_CURRENT_CONFIG = 0x80000005,
    };


    //----------------------------------------------------------------------------
    //                        Registry API Declarations
    //----------------------------------------------------------------------------

    /// <summary>Opens the specified registry key.</summary>
    /// <remarks>https://msdn.microsoft.com/en-us/library/windows/desktop/ms724897(v=vs.85).aspx</remarks>
    [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true, CharSet = CharSet.Unicode)]
       public static extern int RegOpenKeyEx(
           UIntPtr hKey,
           string subKey,
           int ulOptions,
           RegSAM samDesired,
           out UIntPtr hkResult);

    /// <summary>Closes a handle to the specified registry key.</summary>
    /// <remarks>https://msdn.microsoft.com/en-us/library/windows/desktop/ms724837(v=vs.85).aspx</remarks>
	[DllImport("advapi32.dll", SetLastError=true)]
	public static extern int RegCloseKey(UIntPtr hKey);

    /// <summary>Retrieves the type and data for the specified value name associated with an open registry key.</summary>
    /// <remarks>https://msdn.microsoft.com/en-us/library/windows/desktop/ms724911(v=vs.85).aspx</remarks>
       [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = CharSet.Unicode)]
       private static extern int RegQueryValueEx(
           UIntPtr hKey,
           string lpValueName,
           int lpReserved,
           out UInt32 lpType,
           IntPtr lpData,  // if lpData is passed with System.IntPtr.Zero, the actual length required is returned in lpcbData.
           ref UInt32 lpcbData);

    /// <summary>Enumerates the subkeys of the specified open registry key.</summary>
    /// <remarks>https://msdn.microsoft.com/en-us/library/windows/desktop/ms724862(v=vs.85).aspx</remarks>
           //http://www.pinvoke.net/default.aspx/advapi32.regenumkeyex
           [DllImport("advapi32.dll", EntryPoint = "RegEnumKeyExW", SetLastError = true, CharSet = CharSet.Unicode)]
       private static extern int RegEnumKeyEx(
           UIntPtr hkey,
           UInt32 index,
           StringBuilder lpName,
           ref UInt32 lpcbName,
           IntPtr reserved,
           IntPtr lpClass,
           IntPtr lpCcbClass,
           IntPtr lpftLastWriteTime);

    /// <summary>Enumerates the values for the specified open registry key.</summary>
    /// <remarks>https://msdn.microsoft.com/en-us/library/windows/desktop/ms724865(v=vs.85).aspx</remarks>
    [DllImport("advapi32.dll", EntryPoint = "RegEnumValueW", SetLastError = true, CharSet = CharSet.Unicode)]
       private static extern int RegEnumValue(
           UIntPtr hKey,
           UInt32 dwIndex,
           StringBuilder lpValueName,
           ref UInt32 lpcValueName,
           IntPtr lpReserved,
           IntPtr lpType,
           IntPtr lpData,
           IntPtr lpcbData);

    /// <summary>Retrieves information about the specified registry key.</summary>
    /// <remarks>https://msdn.microsoft.com/en-us/library/windows/desktop/ms724902(v=vs.85).aspx</remarks>
    [DllImport("advapi32.dll", EntryPoint = "RegQueryInfoKeyW", SetLastError = true, CharSet = CharSet.Unicode)]
       private static extern int RegQueryInfoKey(
           UIntPtr hKey,
           IntPtr lpClass,
           IntPtr lpcClass,
           IntPtr lpReserved,
           ref UInt32 lpcSubKeys,
           ref UInt32 lpcMaxSubKeyLen,
           IntPtr lpcMaxClassLen,
           ref UInt32 lpcValues,
           ref UInt32 lpcMaxValueNameLen,
           IntPtr lpcMaxValueLen,
           IntPtr lpcbSecurityDescriptor,
           IntPtr lpftLastWriteTime);

    /// <summary>
    /// The access rights for a registry key. For more information, see Registry Key Security and Access Rights.
    ///     See https://msdn.microsoft.com/en-us/library/windows/desktop/ms724878(v=vs.85).aspx
    /// </summary>
    [Flags]
    public enum RegSAM
	{
		QueryValue = 0x00000001,
		SetValue = 0x00000002,
		CreateSubKey = 0x00000004,
		EnumerateSubKeys = 0x00000008,
		Notify = 0x00000010,
		CreateLink = 0x00000020,
           //32 bit keystore on 64 bit systems, ignored on 32-bit machines
       WOW64_32Key = 0x00000200,
           //If this flag isn't valid, i.e. on 32-bit machines, the key WOW64_64Key bit will 
           // return access-denied on a 32-bit system irrespective of reg key being 32/64 bit
       WOW64_64Key = 0x00000100,
       WOW64_Res = 0x00000300,
		Read = 0x00020019,
		Write = 0x00020006,
		Execute = Read,
		AllAccess = 0x000F003F
	}

    /// <summary>Options that can be specified when calling RegOpenKeyEx.
    /// We always use NonVolatile key which will be persisted to the registry.</summary>
    /// <remarks> See https://msdn.microsoft.com/en-us/library/windows/desktop/ms724897(v=vs.85).aspx </remarks>
    [Flags]
    public enum RegOption
    {
        NonVolatile = 0x00000000,
        Volatile = 0x00000001,
        CreateLink = 0x00000002,
        BackupRestore = 0x00000004,
        OpenLink = 0x00000008,
    }

    public enum RegResult
    {
        CreatedNewKey = 0x00000001,
        OpenedExistingKey = 0x00000002
    }

    /// <remarks>See https://msdn.microsoft.com/en-us/library/windows/desktop/ms724884(v=vs.85).aspx </remarks>
    public enum RegType
    {
        REG_NONE = 0,    // no value type
        REG_SZ = 1,   // Unicode nul terminated string
        REG_EXPAND_SZ = 2,    // Unicode nul terminated string
        // (with environment variable references)
        REG_BINARY = 3,    // Free form binary
        REG_DWORD_LITTLE_ENDIAN = 4,    // 32-bit number
        REG_DWORD_BIG_ENDIAN = 5,    // 32-bit number
        REG_LINK = 6,    // Symbolic Link (unicode)
        REG_MULTI_SZ = 7,    // Multiple Unicode strings
        REG_RESOURCE_LIST = 8,    // Resource list in the resource map
        REG_FULL_RESOURCE_DESCRIPTOR = 9, // Resource list in the hardware description
        REG_RESOURCE_REQUIREMENTS_LIST = 10,
        REG_QWORD_LITTLE_ENDIAN = 11   // 64-bit number
	}

    /// <summary>GetKeyInfo retrieves info on a subkey and a value in a subkey.</summary>
    /// <remarks>
    /// Designed to get the count of keys and values in a subkey.
    /// The subkeys names and values can then be retrieved via
    /// individual calls.
    /// </remarks>
    /// <param name="hive">The hive key being requested. Refer to the enum Hive.</param>
    /// <param name="keyPath">The path to the key.</param>
    /// <param name="numKeys">The numKeys returned by Win32 call.</param>
    /// <param name="numValues">The numValues returned by Win32 call.</param>
    /// <param name="bUse64Bit">Whether/not to use the 64/32 bit redirector</param>
    /// <returns>0 if successful, anything else is an error returned by Win32</returns>
	// Get key info and number of values.
	private static int GetKeyInfo(
		RegistryUtil.Hive hive, 
		String keyPath, 
		ref int numKeys,
		ref int numValues,
        bool bUse64Bit)
	{
		int err =ERROR_NONE;
		// Hive values are the predefined handle constants, so the enum value itself is passed as
		// the root handle.
		UIntPtr hiveVal = new UIntPtr(Convert.ToUInt32(hive));
		// The view bit sets which registry a 64-bit Windows exposes; KEY_READ (0x20019) plus 0x100
		// gives 0x20119, while the 32-bit branch gives 0x20219.
		RegSAM moreFlags = (RegSAM) (KEY_READ | (bUse64Bit ? KEY_WOW64_64KEY : (int)RegSAM.WOW64_32Key));
		UIntPtr pHkey = UIntPtr.Zero;

		// Parameters not used.
		IntPtr pGroup = IntPtr.Zero;
		IntPtr b   = IntPtr.Zero;
		IntPtr c   = IntPtr.Zero;
		UInt32 subkeys = 0;
		UInt32 subkeyLength = 0;
		IntPtr f   = IntPtr.Zero;
		UInt32 values = 0;
		UInt32 valueNameLength = 0;
		IntPtr i   = IntPtr.Zero;
		IntPtr j   = IntPtr.Zero;
		IntPtr k   = IntPtr.Zero;

		// Any exception is swallowed; the caller only sees err, and numKeys and numValues are left
		// unchanged unless both native calls succeed.
		try
		{
			err = RegOpenKeyEx(hiveVal, keyPath, 0, moreFlags, out pHkey);

			if (err == ERROR_NONE)
			{
				err = RegQueryInfoKey(pHkey,
					pGroup,
					b,
					c,
					ref subkeys,
					ref subkeyLength,
					f,
					ref values,
					ref valueNameLength,
					i,
					j,
					k);
				if (err == ERROR_NONE)
				{
					numKeys = (int)subkeys;
					numValues = (int)values;
				}
			}
		}
		catch(Exception)
		{
		}
		finally
		{
			// The handle is closed only if the open call filled it, so a failed open never closes
			// the zero handle.
			if (pHkey != UIntPtr.Zero)
				RegCloseKey(pHkey);
		}
		return err;
	}// GetKeyInfo

    /// <summary>
    /// Gets Names of sub keys of hive keyPath (uses 64-bit registry view)
    /// </summary>
    /// <param name="hive"></param>
    /// <param name="keyPath"></param>
    /// <returns></returns>
    public static String[] GetAllSubKeyNames(
		RegistryUtil.Hive hive, 
		String keyPath)
	{
		int err=ERROR_NONE;
	    // This overload always reads the 64-bit view and discards the error code, so a failure
	    // shows only as a null result.
	    bool bUse64Bit = true;
		return GetAllSubKeyNames(hive, keyPath, out err, bUse64Bit);
	}

    /// <summary>
    /// Get the names of all sub keys in a key
    /// </summary>
    /// <param name="hive"></param>
    /// <param name="keyPath"></param>
    /// <param name="err"></param>
    /// <param name="bUse64Bit"></param>
    /// <returns></returns>
	public static String[] GetAllSubKeyNames(
		RegistryUtil.Hive hive, 
		String keyPath, 
		out int err,
		bool bUse64Bit)
	{
		// Stays null when the key cannot be opened or queried; callers must tell that apart from
		// an empty array for a key with no subkeys.
		String[] strArray = null;
		err=ERROR_NONE;
		UIntPtr hiveVal		= new UIntPtr(Convert.ToUInt32(hive));
        RegSAM moreFlags = (RegSAM)(KEY_READ | (bUse64Bit ? KEY_WOW64_64KEY : (int)RegSAM.WOW64_32Key));
        UIntPtr pHkey = UIntPtr.Zero;

		//Parameters not used.
		IntPtr pGroup		= IntPtr.Zero;
		IntPtr b			= IntPtr.Zero;
		IntPtr c			= IntPtr.Zero;
		UInt32 subkeys		= 0;
		UInt32 subkeyLength = 0;
		IntPtr f			= IntPtr.Zero;
		UInt32 values		= 0;
		UInt32 valueNameLength	= 0;
		IntPtr i			= IntPtr.Zero;
		IntPtr j			= IntPtr.Zero;
		IntPtr k			= IntPtr.Zero;

		// The opened handle is closed once the names are read.
		if ((err=RegOpenKeyEx(hiveVal, keyPath, 0, moreFlags, out pHkey)) == ERROR_NONE)
		{
			err = RegQueryInfoKey(pHkey,
				pGroup,
				b,
				c,
				ref subkeys,
				ref subkeyLength,
				f,
				ref values,
				ref valueNameLength,
				i,
				j,
				k);
			if (err == ERROR_NONE)
			{
				strArray = new String[subkeys];
				// One buffer is reused for every name; the longest name reported by
				// RegQueryInfoKey, plus its terminating NUL, sizes it.
				StringBuilder name = new StringBuilder((int)subkeyLength + 1);
				// Enumerate.
				for (UInt32 index = 0; index < subkeys; index++)
				{
					try
					{
						// The length is reset before each call because RegEnumKeyEx overwrites it
						// with the returned name length.
						UInt32 temp = subkeyLength + 1;
						// If enumeration fails for one index, that slot stays null and err keeps
						// the last failing code while the loop goes on.
						if ((err=RegEnumKeyEx(pHkey, index, name, ref temp, i, pGroup, b, k))
							== ERROR_NONE)
						{
							strArray[index] = name.ToString();
						}
					}
					catch(Exception)
					{
						// An exception marks only this slot as empty so the remaining names are
						// still collected.
						strArray[index] = String.Empty;
					}
				}
			}
			RegCloseKey(pHkey);
		}
		return strArray;
	}

    /// <summary>
    /// Gets names of values in a key
    /// </summary>
    /// <param name="hive"></param>
    /// <param name="keyPath"></param>
    /// <returns></returns>
    public static String[] GetAllSubKeyValueNames(RegistryUtil.Hive hive, String keyPath)
	{
		int err=ERROR_NONE;
	    bool bUse64Bit = true;
		return GetAllSubKeyValueNames(hive, keyPath, out err, bUse64Bit);
	}

    /// <summary>
    /// Gets names of values in a key
    /// </summary>
    /// <param name="hive"></param>
    /// <param name="keyPath"></param>
    /// <param name="err"></param>
    /// <param name="bUse64Bit"></param>
    /// <returns></returns>
	public static String[] GetAllSubKeyValueNames(RegistryUtil.Hive hive, String keyPath, 
		out int err, bool bUse64Bit)
	{
		err = ERROR_NONE;
		String[] strArray = null;
        UIntPtr hiveVal = new UIntPtr(Convert.ToUInt32(hive));
        RegSAM moreFlags = (RegSAM)(KEY_READ | (bUse64Bit ? KEY_WOW64_64KEY : (int)RegSAM.WOW64_32Key));
        UIntPtr pHkey = UIntPtr.Zero;

		//Parameters not used.
		IntPtr pGroup		= IntPtr.Zero;
		IntPtr b			= IntPtr.Zero;
		IntPtr c			= IntPtr.Zero;
		UInt32 subkeys		= 0;
		UInt32 subkeyLength = 0;
		IntPtr f			= IntPtr.Zero;
		UInt32 values		= 0;
		UInt32 valueNameLength	= 0;
		IntPtr i			= IntPtr.Zero;
		IntPtr j			= IntPtr.Zero;
		IntPtr k			= IntPtr.Zero;

		// As with subkeys, the handle opened here is closed once the names are read.
		if ((err=RegOpenKeyEx(hiveVal, 
				keyPath, 
				0, 
				moreFlags,
				out pHkey)) == ERROR_NONE)
		{
			err = RegQueryInfoKey(pHkey,
				pGroup,
				b,
				c,
				ref subkeys,
				ref subkeyLength,
				f,
				ref values,
				ref valueNameLength,
				i,
				j,
				k);
			if (err == ERROR_NONE)
			{		
				// Sized from the value count at query time; a value added or removed during the
				// loop leaves slots null or unread.
				strArray = new String[values];
				StringBuilder name =
					new StringBuilder((int)valueNameLength + 1);
				//Enumerate.
				for (UInt32 index=0; index<values; index++)
				{
					try
					{
						UInt32 temp = valueNameLength + 1;
						// The same zero pointer fills the reserved, type, data and size arguments,
						// so only names are fetched.
						if ((err=RegEnumValue(pHkey, index, name, ref temp, i, i, i, i)) == ERROR_NONE)
						{
							strArray[index] = name.ToString();
						}
					}
					catch(Exception)
					{
						strArray[index] = String.Empty;
					}
				}
			}
			RegCloseKey(pHkey);
		}
		return strArray;
	}

    public static String ReadRegistryValue(		
		RegistryUtil.Hive hive, 
		String keyPath,
		String valueName)
	{
		RegistryUtil.RegType regType;
		int win32Error;
		// Always reads the 64-bit view and drops the type and error code.
		bool bUse64Bit = true;
		return(ReadRegistryValue(hive, keyPath, valueName, out regType, out win32Error, bUse64Bit));
	}

    public static String ReadRegistryValue(		
					RegistryUtil.Hive hive, 
					String keyPath,
					String valueName,
					out RegistryUtil.RegType regType,
					out int win32Error,
					bool bUse64Bit)
	{
		String value = null;
		IntPtr data = IntPtr.Zero;
		UInt32 dataLength = 0;
		UInt32 valueType;
		regType = RegistryUtil.RegType.REG_NONE;
		win32Error = ERROR_NONE;
        UIntPtr hiveVal = new UIntPtr(Convert.ToUInt32(hive));
        RegSAM moreFlags = (RegSAM)(KEY_READ | (bUse64Bit ? KEY_WOW64_64KEY : (int)RegSAM.WOW64_32Key));
        UIntPtr pHkey = UIntPtr.Zero;

		try
		{
			win32Error = RegOpenKeyEx(hiveVal, 
				keyPath,
				0, 
				moreFlags,
				out pHkey);
            if (win32Error == ERROR_NONE)
			{
				try
				{
					// Get length required for the buffer to get the data.
					win32Error = RegQueryValueEx(pHkey, 
							valueName, 
							0, 
							out valueType,
							data, 
							ref dataLength);
					if (win32Error == ERROR_NONE)
					{
						int length = (int)dataLength;
						switch ((RegistryUtil.RegType)valueType)
						{
							// Only DWORD and string types produce text; every other type returns
							// null while regType still reports the type.
							case RegType.REG_DWORD_LITTLE_ENDIAN:
								data = 
									Marshal.AllocHGlobal(length);
								// now get the data
								RegQueryValueEx(pHkey, 
									valueName, 
									0, 
									out valueType,
									data, 
									ref dataLength);
								Byte[] dwValue = new Byte[length];
								// convert from pointer
								// To fixed size array.
								Marshal.Copy(data, 
									dwValue, 
									0, 
									length);			
								Marshal.FreeHGlobal(data);
								data = IntPtr.Zero;
								// Assumes the value holds at least 4 bytes; a shorter value throws
								// here and is swallowed, giving null.
								UInt32 val = BitConverter.ToUInt32(dwValue, 0);
								value = val.ToString();
							break;
							case RegType.REG_SZ:
							case RegType.REG_EXPAND_SZ:
								data = 
									Marshal.AllocHGlobal(length);
								// now get the data
								RegQueryValueEx(pHkey, 
									valueName, 
									0, 
									out valueType,
									data, 
									ref dataLength);
								Byte[] sValue  = new Byte[length];
								// convert from pointer
								// To fixed size array.
								Marshal.Copy(data, 
									sValue, 
									0, 
									length);			
								Marshal.FreeHGlobal(data);
								data = IntPtr.Zero;
								// RegQueryValueExW returns the string as UTF-16, without a BOM.
								value = Encoding.Unicode.GetString(sValue);
								if ((value != null) && (value.Length > 0))
								{
									// Stored strings usually end with a terminating NUL; one
									// trailing NUL character is dropped, any further ones stay.
									if (value[value.Length - 1] == 0)
										value = value.Remove(value.Length - 1);
									if (valueType == (UInt32)RegType.REG_EXPAND_SZ)
										value = Environment.ExpandEnvironmentVariables(value);
								}
							break;
							default:
							break;
                            }
                    // Set only when the size query succeeded, even if the type yielded no text.
                    regType = (RegistryUtil.RegType)valueType;
					}
				}
				catch(Exception)
				{
                }
				finally
				{
					// Frees the buffer only if an exception struck between allocation and the
					// in-case free, which resets data to zero.
					if (data != IntPtr.Zero)
						Marshal.FreeHGlobal(data);
				}
			}
		}
		finally
		{
			if (pHkey != UIntPtr.Zero)
				RegCloseKey(pHkey);
		}
		return value;

	}//ReadRegistryValue

    /// <summary>
    /// Picks an encoding by BOM first, then a UTF-8 scan, then NUL-byte ratios, then a charset or
    /// encoding declaration, else the system default; text receives the decoded bytes.
    /// </summary>
    public static System.Text.Encoding DetectTextEncoding(byte[] b, out String text)
    {
        //* Detect byte order mark if any - otherwise assume default
        int sampleSize = 1000;

        // The four-byte UTF-32 marks are tested before the two-byte UTF-16 marks because the
        // UTF-32 LE mark begins with the UTF-16 LE one.
        if (b.Length >= 4 && b[0] == 0x00 && b[1] == 0x00 && b[2] == 0xfe && b[3] == 0xff)
        {
            text = Encoding.GetEncoding("utf-32BE").GetString(b, 4, b.Length - 4);
            return Encoding.GetEncoding("utf-32BE");
        }
        if (b.Length >= 4 && b[0] == 0xff && b[1] == 0xfe && b[2] == 0x00 && b[3] == 0x00)
        {
            text = Encoding.UTF32.GetString(b, 4, b.Length - 4);
            return Encoding.UTF32;
        }
        if (b.Length >= 2 && b[0] == 0xfe && b[1] == 0xff)
        {
            text = Encoding.BigEndianUnicode.GetString(b, 2, b.Length - 2);
            return Encoding.BigEndianUnicode;
        }
        if (b.Length >= 2 && b[0] == 0xff && b[1] == 0xfe)
        {
            text = Encoding.Unicode.GetString(b, 2, b.Length - 2);
            return Encoding.Unicode;
        }
        if (b.Length >= 3 && b[0] == 0xef && b[1] == 0xbb && b[2] == 0xbf)
        {
            text = Encoding.UTF8.GetString(b, 3, b.Length - 3); //* NB UTF8 Encoding object has BOM/preamble turned off
            return Encoding.UTF8;
        }
        if (b.Length >= 3 && b[0] == 0x2b && b[1] == 0x2f && b[2] == 0x76)
        {
            text = Encoding.UTF7.GetString(b, 3, b.Length - 3);
            return Encoding.UTF7;
        }
        //* If the buffer is big and has no BOM, it's hard to reliably detect UTF8 (if the text part is small),
        //* if no extended UTF8 chars are present it doesn't matter as ASCII is a subset of UTF8.
        //* Try to detect 7 Bit ASCII vs. 16bit Unicode vs. ANSI (A citrix server for example) for small buffers.
        //*
        //* Heuristic for text without BOM:
        //* Count the number of 0 bytes in the first 1000 (or file size) bytes. If 0 bytes are more than 10% of data,
        //* it is likely binary unless it is UTF16 or UTF32 data:
        if (sampleSize == 0 || sampleSize > b.Length)
            sampleSize = b.Length;

        //* We test for UTF8 first - do not have pure ASCII files
        int i = 0;
        bool UTF8 = false;
        // The last four bytes are never scanned, so multibyte checks can read up to b[i+3] without
        // running past the sample.
        while (i < sampleSize - 4)
        {
            if (b[i] <= 0x7F)
                i += 1; //* ASCII char up to 127
            else if (b[i] >= 0xC2 && b[i] <= 0xDF && b[i + 1] >= 0x80 && b[i + 1] < 0xC0)
            {
                i += 2;
                UTF8 = true;
            }
            else if (b[i] >= 0xE0 && b[i] <= 0xF0
              && b[i + 1] >= 0x80 && b[i + 1] < 0xC0
              && b[i + 2] >= 0x80 && b[i + 2] < 0xC0)
            {
                i += 3;
                UTF8 = true;
            }
            else if (b[i] >= 0xF0 && b[i] <= 0xF4 && b[i + 1] >= 0x80 && b[i + 1] < 0xc0
              && b[i + 2] >= 0x80 && b[i + 2] < 0xC0 && b[i + 3] >= 0x80 && b[i + 3] < 0xC0)
            {
                i += 4;
                UTF8 = true;
            }
            else
            {
                // One byte outside the accepted patterns rejects UTF-8 even if earlier sequences
                // matched.
                UTF8 = false;
                break;
            }
        }
        // Pure ASCII leaves UTF8 false and falls through to the later checks.
        if (UTF8 == true)
        {
            text = Encoding.UTF8.GetString(b);
            return Encoding.UTF8;
        }

        double nullCount = 0;

        //* Now we need to guess different 8 bit formats
        double threshold = 0.1;
        //* UTF16 LE XML file
        int byte1 = 0;
        // Counts zero bytes at odd offsets; for example "AB" as UTF-16 LE is 41 00 42 00, giving 2
        // of 4 sampled bytes, 0.5 over the 0.1 threshold.
        for (byte1 = 1; byte1 < sampleSize; byte1 += 2)
        {
            if (b[byte1] == 0)
                nullCount += 1;
        }
        // The ratio divides by the whole sample size although only half the bytes are tested.
        if ((nullCount) / sampleSize > threshold)
        {
            text = System.Text.Encoding.Unicode.GetString(b);
            return System.Text.Encoding.Unicode;
        }
        nullCount = 0;

        //* UTF16 BE XML file
        int off;
        // Even offsets are zero for ASCII text in UTF-16 BE.
        for (off = 0; off < sampleSize; off += 2)
        {
            if (b[off] == 0) nullCount += 1;
        }
        if (nullCount / sampleSize > threshold)
        {
            text = System.Text.Encoding.BigEndianUnicode.GetString(b);
            return System.Text.Encoding.BigEndianUnicode;
        }

        //* find explicit ansi code from text
        // search for "charset"  or "encoding" in the text and extract value till quote or double quote or space or > or end of line
        for (byte1 = 0; byte1 < sampleSize - 9; byte1++)
        {
            if ((((b[byte1] == 0x63) || (b[byte1] == 0x43)) &&
                ((b[byte1 + 1] == 0x68) || (b[byte1 + 1] == 0x48)) &&
                ((b[byte1 + 2] == 0x61) || (b[byte1 + 2] == 0x41)) &&
                ((b[byte1 + 3] == 0x72) || (b[byte1 + 3] == 0x52)) &&
                ((b[byte1 + 4] == 0x73) || (b[byte1 + 4] == 0x53)) &&
                ((b[byte1 + 5] == 0x65) || (b[byte1 + 5] == 0x45)) &&
                ((b[byte1 + 6] == 0x74) || (b[byte1 + 6] == 0x54)) &&
                (b[byte1 + 7] == 0x3d)) // "="
                || ((b[byte1] == 0x65) || (b[byte1] == 0x45)) &&
                ((b[byte1 + 1] == 0x6e) || (b[byte1 + 1] == 0x4e)) &&
                ((b[byte1 + 2] == 0x63) || (b[byte1 + 2] == 0x43)) &&
                ((b[byte1 + 3] == 0x6f) || (b[byte1 + 3] == 0x4f)) &&
                ((b[byte1 + 4] == 0x64) || (b[byte1 + 4] == 0x44)) &&
                ((b[byte1 + 5] == 0x69) || (b[byte1 + 5] == 0X49)) &&
                ((b[byte1 + 6] == 0x6e) || (b[byte1 + 6] == 0X4e)) &&
                ((b[byte1 + 7] == 0x67) || (b[byte1 + 7] == 0X47)) &&
                (b[byte1 + 8] == 0x3d)
                )
            {
                // Skips past "charset=" (8 bytes) or "encoding=" (9 bytes) to the start of the
                // name.
                if (((b[byte1] == 0x63) || (b[byte1] == 0x43))) byte1 += 8;
                else byte1 += 9;
                // check for " or ' skip
                if ((b[byte1] == 0x22) || (b[byte1] == 0x27)) byte1 += 1;
                var start = byte1;
                while (
                        (byte1 < sampleSize) && ((b[byte1] == 0x5f) || (b[byte1] == 0x2d) // "-" or "_"
                                        || ((b[byte1] >= 0x30) && (b[byte1] <= 0x39))
                                         || ((b[byte1] >= 0x61) && (b[byte1] <= 0x7a))
                                         || ((b[byte1] >= 0x41) && (b[byte1] <= 0x5a))))
                {
                    byte1 += 1;
                }
                // An empty name makes GetEncoding throw, which lands in the catch and then ends
                // the search.
                byte[] temp = new byte[byte1 - start];
                Array.Copy(b, start, temp, 0, byte1 - start);
                try
                {
                    String encoding = System.Text.Encoding.ASCII.GetString(temp);

                    text = System.Text.Encoding.GetEncoding(encoding).GetString(b);
                    return System.Text.Encoding.GetEncoding(encoding);
                }
                catch
                {
                    //* just fall through to default encoding
                }
                // Only the first declaration found is tried; a failed lookup ends the search.
                break;
            }
        }
        //* Return default ANSI (Western) encoding if nothing else worked
        text = System.Text.Encoding.Default.GetString(b);
        return System.Text.Encoding.Default;
    }

    //----------------------------------------------------------------------------
    //      Reads through Microsoft.Win32.RegistryKey (the "64" ones in the 64-bit view)
    //----------------------------------------------------------------------------

    private static RegistryKey OpenKey(Hive hive, String keyPath, RegistryView view)
    {
        // Hive values are the predefined handles, which RegistryHive numbers the same way.
        using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)hive, view))
        {
            return baseKey.OpenSubKey(keyPath);
        }
    }

    /// <summary>Strings and numbers as text, as ReadRegistryValue gives them; other types and a missing value give null.</summary>
    private static String ReadText(Hive hive, String keyPath, String valueName, RegistryView view)
    {
        using (RegistryKey key = OpenKey(hive, keyPath, view))
        {
            object value = key == null ? null : key.GetValue(valueName);
            return value is String || value is int || value is long ? value.ToString() : null;
        }
    }

    /// <summary>Reads a value under HKEY_LOCAL_MACHINE in the process's own view.</summary>
    public static String ReadRegKey(String keyPath, String valueName)
    {
        return ReadText(Hive.HKEY_LOCAL_MACHINE, keyPath, valueName, RegistryView.Default);
    }

    public static String ReadRegKey64(Hive hive, String keyPath, String valueName)
    {
        return ReadText(hive, keyPath, valueName, RegistryView.Registry64);
    }

    /// <summary>A DWORD or QWORD value; null when it is missing or of another type.</summary>
    public static long? ReadRegKey64Numeric(Hive hive, String keyPath, String valueName)
    {
        using (RegistryKey key = OpenKey(hive, keyPath, RegistryView.Registry64))
        {
            object value = key == null ? null : key.GetValue(valueName);
            return value is int || value is long ? Convert.ToInt64(value) : (long?)null;
        }
    }

    /// <summary>The subkey names, or an empty array when the key does not exist.</summary>
    public static String[] GetSubKeyNames(Hive hive, String keyPath)
    {
        using (RegistryKey key = OpenKey(hive, keyPath, RegistryView.Registry64))
        {
            return key == null ? new String[0] : key.GetSubKeyNames();
        }
    }

    public static bool RegistryKeyExists(Hive hive, String keyPath)
    {
        using (RegistryKey key = OpenKey(hive, keyPath, RegistryView.Registry64))
        {
            return key != null;
        }
    }

    /// <summary>
    /// Finds the first subkey of parentKey whose value matchValueName equals matchValueData (an
    /// Uninstall entry by DisplayName, say) and returns its value wantedValueName; null when none
    /// matches.
    /// </summary>
    public static String GetDataBy_KeyValueNameAndValueData64(Hive hive, String parentKey,
        String matchValueName, String matchValueData, String wantedValueName)
    {
        foreach (String subKey in GetSubKeyNames(hive, parentKey))
        {
            String keyPath = parentKey + "\\" + subKey;
            if (String.Equals(ReadRegKey64(hive, keyPath, matchValueName), matchValueData))
            {
                return ReadRegKey64(hive, keyPath, wantedValueName);
            }
        }
        return null;
    }
};
}
