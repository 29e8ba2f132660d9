/*
 * Inventories the machine's printers and manages them through the Windows spooler (winspool.drv),
 * WMI queries, System.Printing queues and the per-user registry hives under HKEY_USERS. Most
 * spooler reads go through GetPrinterData, which opens the printer, asks GetPrinter for the needed
 * size and fills a byte array. It also records that array's pinned address in the thread-static
 * lastDataAddress. Callers copy the bytes into unmanaged memory and use ReadBufferString to move
 * the string pointers inside the structure from that recorded base onto their copy.
 * GetPrinterDataList builds the full inventory by calling GetPrinterList for installed printers
 * and then for each user's network connections, merging per-user accounts and default flags into
 * one list.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Drawing.Printing;
using System.Linq;
using System.Globalization;
using Microsoft.Win32;
using System.Printing;
using System.Security.Principal;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// All members are static, so the class is used without an instance. Callers get either plain
    /// results (lists, dictionaries, structs) or a bool with an error message through a ref or out
    /// string.
    /// </summary>
    public class PrinterUtil
    {
        #region error codes
        /// <summary>
        /// Win32 code that EnumPrinterData returns once the index passes the last stored value; it
        /// ends the enumeration loop in GetPrinterParameters.
        /// </summary>
        private const uint ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// Compared with EnumPrinterData return values, which report errors as return codes rather
        /// than through the last-error value.
        /// </summary>
        private const uint ERROR_SUCCESS = 0;

		#endregion

        #region Printer Attributes
		/// <summary>
		/// Attribute bits tested by IsPrinterRemote on the level 4 Attributes field; the network
		/// bit is checked before the local bit.
		/// </summary>
		private const uint PRINTER_ATTRIBUTE_NETWORK = 0x00000010;
		/// <summary>
		/// Printers with neither this bit nor the network bit make IsPrinterRemote return -1.
		/// </summary>
		private const uint PRINTER_ATTRIBUTE_LOCAL = 0x00000040;
		#endregion

		#region Printer Status Codes
		/// <summary>
		/// Status bits of the level 6 dwStatus field; GetStatusCollection tests each one
		/// separately, so several can be reported at once.
		/// </summary>
		private const uint PRINTER_STATUS_PAUSED               = 0x00000001;
		private const uint PRINTER_STATUS_ERROR                = 0x00000002;
		private const uint PRINTER_STATUS_PENDING_DELETION     = 0x00000004;
		private const uint PRINTER_STATUS_PAPER_JAM            = 0x00000008;
		private const uint PRINTER_STATUS_PAPER_OUT            = 0x00000010;
		private const uint PRINTER_STATUS_MANUAL_FEED          = 0x00000020;
		private const uint PRINTER_STATUS_PAPER_PROBLEM        = 0x00000040;
		private const uint PRINTER_STATUS_OFFLINE              = 0x00000080;
		private const uint PRINTER_STATUS_IO_ACTIVE            = 0x00000100;
		private const uint PRINTER_STATUS_BUSY                 = 0x00000200;
		private const uint PRINTER_STATUS_PRINTING             = 0x00000400;
		private const uint PRINTER_STATUS_OUTPUT_BIN_FULL      = 0x00000800;
		private const uint PRINTER_STATUS_NOT_AVAILABLE        = 0x00001000;
		private const uint PRINTER_STATUS_WAITING              = 0x00002000;
		private const uint PRINTER_STATUS_PROCESSING           = 0x00004000;
		private const uint PRINTER_STATUS_INITIALIZING         = 0x00008000;
		private const uint PRINTER_STATUS_WARMING_UP           = 0x00010000;
		private const uint PRINTER_STATUS_TONER_LOW            = 0x00020000;
		private const uint PRINTER_STATUS_NO_TONER             = 0x00040000;
		private const uint PRINTER_STATUS_PAGE_PUNT            = 0x00080000;
		private const uint PRINTER_STATUS_USER_INTERVENTION    = 0x00100000;
		private const uint PRINTER_STATUS_OUT_OF_MEMORY        = 0x00200000;
		private const uint PRINTER_STATUS_DOOR_OPEN            = 0x00400000;
		private const uint PRINTER_STATUS_SERVER_UNKNOWN       = 0x00800000;
		private const uint PRINTER_STATUS_POWER_SAVE           = 0x01000000;
		private const uint PRINTER_STATUS_SERVER_OFFLINE       = 0x02000000;
		private const uint PRINTER_STATUS_DRIVER_UPDATE_NEEDED = 0x04000000;
		#endregion

		#region error codes
		/// <summary>
		/// Return codes of GetPrinterDataEx, which, like EnumPrinterData, returns its Win32 error
		/// directly.
		/// </summary>
		private const int ERROR_NONE = 0;
		/// <summary>
		/// Returned by the size probe in GetPrinterInfoFromRegistry when the value exists; cbNeeded
		/// then holds the byte count.
		/// </summary>
		private const int ERROR_MORE_DATA = 234;
		#endregion

		#region OpenPrinter option flags
		/// <summary>
		/// Option flags for the PRINTER_OPTIONS passed to OpenPrinter2; GetPrinterData sets only
		/// the no-cache flag.
		/// </summary>
		private const uint PRINTER_OPTION_NO_CACHE      = 0x00000001;
		private const uint PRINTER_OPTION_CACHE         = 0x00000002;
		private const uint PRINTER_OPTION_CLIENT_CHANGE = 0x00000004;
		private const uint PRINTER_OPTION_NO_CLIENT_DATA= 0x00000008;
		#endregion

		#region internal data structures
		/// <summary>
		/// Passed by pointer to OpenPrinter in DeletePrinter so the handle is opened with the
		/// access mask set there; the field order must match the native layout because it is
		/// marshalled with StructureToPtr.
		/// </summary>
		internal struct PRINTER_DEFAULTS
		{
			public IntPtr pDatatype;
			public IntPtr pDevMode;
			public int DesiredAccess;
		};

		/// <summary>
		/// cbSize must hold the marshalled size of this struct before OpenPrinter2 reads it, as
		/// GetPrinterData sets it.
		/// </summary>
		internal struct PRINTER_OPTIONS
		{
			public uint cbSize;
			public uint dwFlags;
		}

		/// <summary>
		/// Level 4 layout read by IsPrinterRemote; only Attributes is used, so its string pointers
		/// are never rebased.
		/// </summary>
		internal struct PRINTER_INFO_4
		{
			public IntPtr pPrinterName;
			public IntPtr pServerName;
			public uint Attributes;
		}

		/// <summary>
		/// Level 6 layout with a single status word, read by GetStatusCollection.
		/// </summary>
		internal struct PRINTER_INFO_6
		{
			public uint dwStatus;
		}

        /// <summary>
        /// Level 1 layout read by GetPrinterBasicInfo; the pointer fields point into the buffer
        /// GetPrinter filled and must be rebased with ReadBufferString before reading.
        /// </summary>
        internal struct PRINTER_INFO_1
        {
            public uint Flags;
            public IntPtr pDescription;
            public IntPtr pName;
            public IntPtr pComment;
        }

        /// <summary>
        /// Level 2 layout read by GetPrinterInfo; field order and widths must match the native
        /// structure because it is mapped with PtrToStructure from the raw GetPrinter buffer.
        /// </summary>
        internal struct PRINTER_INFO_2
        {
            public IntPtr pServerName;
            public IntPtr pPrinterName;
            public IntPtr pShareName;
            public IntPtr pPortName;
            public IntPtr pDriverName;
            public IntPtr pComment;
            public IntPtr pLocation;
            public IntPtr pDevMode; 
            public IntPtr pSepFile;
            public IntPtr pPrintProcessor;
            public IntPtr pDatatype;
            public IntPtr pParameters;
            public IntPtr pSecurityDescriptor;     
            public uint Attributes; 
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            public uint cJobs;
            public uint AveragePPM;
        } 

        /// <summary>
        /// Managed copy of the level 2 data with strings already read out; when GetPrinterInfo
        /// fails every string stays null, which GetPrinterList tests through szPrinterName.
        /// </summary>
        public struct PrinterInfo
        {
            public string szServerName;
            public string szPrinterName;
            public string szShareName;
            public string szPortName;
            public string szDriverName;
            public string szComment;
            public string szLocation;
            public string szSepFile;
            public string szPrintProcessor;
            public string szDatatype;
            public string szParameters;
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            public uint cJobs;
            public uint AveragePPM;
        }

		#endregion

		#region public functions

		/// <summary>
		/// Function opens handle for desired printer. It is limited to local printers
		/// To enable access also to remote/mapped printers use function OpenPrinter2
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint = "OpenPrinterW",
			SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
			CallingConvention = CallingConvention.StdCall)]
		public static extern bool OpenPrinter(IntPtr printerNameIntPtr, 
			out IntPtr hPrinter, IntPtr pd);

		/// <summary>
		/// Function opens handle for desired remote/mapped printer. It also works for local printers.
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint = "OpenPrinter2W", 
			SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
			CallingConvention = CallingConvention.StdCall)]
		public static extern bool OpenPrinter2(IntPtr printerNameIntPtr, 
			out IntPtr hPrinter, IntPtr pd, IntPtr po);

		/// <summary>
		/// Function closes printer handle opened by functions OpenPrinter or OpenPrinter2
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint = "ClosePrinter",
			SetLastError = true, ExactSpelling = true,
			CallingConvention = CallingConvention.StdCall)]
		public static extern bool ClosePrinter(IntPtr hPrinter);

		/// <summary>
		/// Reads one named value under a printer-data key; called first with a null buffer and size
		/// 0 to learn the size, then again with a buffer of that size.
		/// </summary>
		[DllImport("winspool.drv", CharSet = CharSet.Auto)]
		public static extern uint GetPrinterDataEx(IntPtr hPrinter,
			string pKeyName, string pValueName, ref UInt32 pType, byte[] pData,
			UInt32 nSize, ref UInt32 pcbNeeded);
		
		/// <summary>
		/// Enumerates printer-data values by index; GetPrinterParameters calls it up to three times
		/// per index, first to learn sizes, then for the name, then for the data.
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint = "EnumPrinterDataW")]
		public static extern uint EnumPrinterData(IntPtr hPrinter, UInt32 dwIndex,
			byte[] pValueName, UInt32 cbValueName, ref UInt32 pcbValueName, ref UInt32 pType,
			byte[] pData, UInt32 cbData, ref UInt32 pcbData);

		/// <summary>
		/// Fills the caller's buffer with the structure for the given level followed by the strings
		/// it points to; when the buffer is too small it fails and reports the required size in
		/// cfBufNeeded.
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint = "GetPrinterW",
			SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
			CallingConvention = CallingConvention.StdCall)]
		public static extern bool GetPrinter(IntPtr hPrinter, UInt32 level, 
			byte[] pValuePrinter, UInt32 cfBuf, ref UInt32 cfBufNeeded);

		/// <summary>
		/// Changes the default printer of the calling user only; per-user defaults for other
		/// accounts are written to the registry by SetDefaultPrinterPerUser.
		/// </summary>
		[DllImport("winspool.drv", EntryPoint = "SetDefaultPrinter",
			CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool SetDefaultPrinter(string Name);

		/// <summary>
		/// Takes a handle that must have been opened with enough access, which
		/// DeletePrinter(string, ref string) requests through PRINTER_DEFAULTS.
		/// </summary>
		[DllImport("winspool.drv", EntryPoint = "DeletePrinter",
			SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern bool DeletePrinter(IntPtr hPrinter);

		/// <summary>
		/// Removes a per-user connection to a shared printer; DeletePrinter tries this before
		/// deleting a local printer.
		/// </summary>
		[DllImport("winspool.drv", EntryPoint = "DeletePrinterConnection",
			CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool DeletePrinterConnection(string printerName);

		/// <summary>
		/// Adds a connection to a shared printer for the calling user; used by MapNetworkPrinter.
		/// </summary>
		[DllImport("winspool.drv", EntryPoint = "AddPrinterConnection",
			CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool AddPrinterConnection(string printerName);

		/// <summary>
		/// Returns every printer-data value as a name-to-value map, converting each by its registry
		/// type; an empty map comes back if the printer cannot be opened, and values of unhandled
		/// types are left out.
		/// </summary>
		public static Dictionary<string, object> GetPrinterParameters(string szPrinterName)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			IntPtr hPrinter = IntPtr.Zero;
			UInt32 result = 0;
			IntPtr szBSTR = Marshal.StringToBSTR(szPrinterName);

			// The BSTR holds the name as UTF-16, the form the wide OpenPrinterW entry point reads.
			if (OpenPrinter(szBSTR, out hPrinter, IntPtr.Zero))
			{
				UInt32 pValueIndex = 0;
				UInt32 pValueNameSize = 0;
				UInt32 pType = 0;
				UInt32 pDataSize = 0;
				// The index advances after every pass, including skipped values, and the loop
				// stops only when EnumPrinterData reports no more items.
				do
				{
					byte[] pValueName = null;
					byte[] pData = null;
					// Zero-sized buffers make this a size probe: the name and data sizes come back
					// in pValueNameSize and pDataSize.
					result = EnumPrinterData(hPrinter, pValueIndex, pValueName, 0, 
						ref pValueNameSize, ref pType, pData, 0, ref pDataSize);

					// The name is fetched only when the probe succeeded and reported a non-zero
					// name size.
					if( (pValueNameSize > 0) && 
						(result == ERROR_SUCCESS) )
					{
						// The allocation is twice the reported size plus two bytes, so a reported
						// 10 gives 22 bytes; the call below still passes the reported size as the
						// buffer length.
						pValueName = new byte[pValueNameSize * 2 + 2];
						result = EnumPrinterData(hPrinter, pValueIndex, pValueName, 
							pValueNameSize, ref pValueNameSize, ref pType, 
							pData, 0, ref pDataSize);

						// Values with zero-length data are not fetched and so never reach the
						// dictionary.
						if (pDataSize > 0)
						{
							// This third call fills the data buffer; its result decides whether
							// the value is added.
							pData = new byte[pDataSize];
							result = EnumPrinterData(hPrinter, pValueIndex, pValueName, 
								pValueNameSize, ref pValueNameSize, ref pType, 
								pData, pDataSize, ref pDataSize);

							if (result == ERROR_SUCCESS)
							{
								//Encode the string in C# unicode format 
								string szValueName = System.Text.Encoding.Unicode.GetString(pValueName);
								string szValue;

								// Unused buffer bytes decode as '\0', so trimming leaves just the
								// name, which lets lookups such as "Model" in GetPrinterList
								// match.
								szValue = szValueName.Trim(new char[] { '\0' });

								RegistryUtil.RegType privRegType;
								privRegType = (RegistryUtil.RegType)pType;
								// pType is reinterpreted as a registry type; REG_NONE and any type
								// without a case add nothing.
								switch (privRegType)
								{
									case RegistryUtil.RegType.REG_NONE:
										break;
									case RegistryUtil.RegType.REG_SZ:
									case RegistryUtil.RegType.REG_EXPAND_SZ:
										// String data is decoded byte by byte as ASCII and then
										// every '\0' removed, so UTF-16 bytes for "AB" (41 00 42
										// 00) become "AB"; characters outside ASCII come out as
										// '?'.
										string szValueData = System.Text.Encoding.ASCII.GetString(pData);
									   	string szValueData2 = szValueData.Trim(new char[] { '\0' });
										szValueData2 = szValueData2.Replace("\0", "");
										dictionary.Add(szValue, szValueData2);
										break;
									case RegistryUtil.RegType.REG_BINARY:
										dictionary.Add(szValue, pData);
										break;
									case RegistryUtil.RegType.REG_DWORD:
										UInt32 dwordData;
										// Reads the first four bytes as a little-endian unsigned
										// value; BitConverter throws if fewer than four bytes were
										// returned.
										dwordData = System.BitConverter.ToUInt32(pData, 0);	
										dictionary.Add(szValue, dwordData);
										break;
									case RegistryUtil.RegType.REG_MULTI_SZ:
										// Multi-string data is decoded as UTF-16, trailing nulls
										// are trimmed, and the rest is split on '\0', so
										// "a\0b\0\0" becomes ["a", "b"].
										string szValueData3 = System.Text.Encoding.Unicode.GetString(pData);
										string szValueData4 = szValueData3.Trim(new char[] { '\0' });
										string[] szSubStrings = szValueData4.Split(new char[] { '\0' });
										dictionary.Add(szValue, szSubStrings);
										break;
									case RegistryUtil.RegType.REG_QWORD:
										UInt64 qwordData;
										// Reads the first eight bytes; BitConverter throws if
										// fewer were returned.
										qwordData = System.BitConverter.ToUInt64(pData, 0);	
										dictionary.Add(szValue, qwordData);
										break;
								}
							}
						}
					}
		
					pValueIndex++;

				} while (result != ERROR_NO_MORE_ITEMS);

				// The handle is closed only on the path where OpenPrinter succeeded.
				ClosePrinter( hPrinter );
			}

			int ii = Marshal.GetLastWin32Error();

			return dictionary;
		}

		/// <summary>
		/// Returns 1 for a network printer, 0 for a local one and -1 when level 4 data cannot be
		/// read or neither attribute bit is set; with both bits set the network check wins and 1 is
		/// returned.
		/// </summary>
		public static int IsPrinterRemote(string szPrinterName)
		{
			int returnValue = -1;
			byte[] pData = null;

			if (true == GetPrinterData(szPrinterName,	4, out pData) )
			{
				// PtrToStructure needs unmanaged memory, so the bytes are copied out; the copy is
				// freed at once because only Attributes is needed, not the strings.
				IntPtr pBuffer = Marshal.AllocHGlobal(pData.Length);
				Marshal.Copy(pData, 0, pBuffer, pData.Length);
				PRINTER_INFO_4 pInfo = (PRINTER_INFO_4)Marshal.PtrToStructure(
					pBuffer, typeof(PRINTER_INFO_4));
				Marshal.FreeHGlobal(pBuffer);

				if (0 != (pInfo.Attributes & PRINTER_ATTRIBUTE_NETWORK) )
				{
					//printer is remote
					returnValue = 1;
				}
				else if (0 != (pInfo.Attributes & PRINTER_ATTRIBUTE_LOCAL) )
				{
					//printer is local
					returnValue = 0;
				}
			}

			return returnValue;
		}

        /// <summary>
        /// Fills the ref outputs from level 1 data and returns true; on failure returns false and
        /// leaves all three outputs unchanged.
        /// </summary>
        public static bool GetPrinterBasicInfo(string szPrinterName, ref uint dwFlags, ref string szDescription, ref string szComment)
        {
            bool result = false;
            byte[] pData = null;

            if (true == GetPrinterData(szPrinterName,	1, out pData) )
            {
                // lastDataAddress must be read right after GetPrinterData on the same thread,
                // because the next call on this thread overwrites it and the string pointers in
                // the buffer are relative to it.
                IntPtr dataAddress = lastDataAddress;
                // The managed bytes are copied to an unmanaged block so the structure and its
                // strings can be read through pointers; the block must stay allocated until the
                // last ReadBufferString call.
                IntPtr pBuffer = Marshal.AllocHGlobal(pData.Length);
                Marshal.Copy(pData, 0, pBuffer, pData.Length);

                PRINTER_INFO_1 pInfo1 = (PRINTER_INFO_1)Marshal.PtrToStructure(
                    pBuffer, typeof(PRINTER_INFO_1));

                dwFlags = pInfo1.Flags;
                // Both strings are read from the unmanaged copy, which is why FreeHGlobal comes
                // only after them.
                szComment = ReadBufferString(pInfo1.pComment, dataAddress, pBuffer);
                szDescription = ReadBufferString(pInfo1.pDescription, dataAddress, pBuffer);

                Marshal.FreeHGlobal(pBuffer);

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns a default PrinterInfo with null strings and zero numbers when level 2 data
        /// cannot be read; otherwise copies the numbers and rebases every string pointer onto the
        /// local copy.
        /// </summary>
        public static PrinterInfo GetPrinterInfo(string szPrinterName)
        {
            PrinterInfo pi2 = new PrinterInfo();
            byte[] pData = null;

            if (true == GetPrinterData(szPrinterName,	2, out pData) )
            {
                // Captured before any other spooler call on this thread so it still matches the
                // buffer in pData.
                IntPtr dataAddress = lastDataAddress;
                IntPtr pBuffer = Marshal.AllocHGlobal(pData.Length);
                Marshal.Copy(pData, 0, pBuffer, pData.Length);

                PRINTER_INFO_2 pInfo2 = (PRINTER_INFO_2)Marshal.PtrToStructure(
                    pBuffer, typeof(PRINTER_INFO_2));

                pi2 = new PrinterInfo();
                pi2.Attributes = pInfo2.Attributes;
                pi2.Priority = pInfo2.Priority;
                pi2.DefaultPriority = pInfo2.DefaultPriority;
                pi2.StartTime = pInfo2.StartTime;
                pi2.UntilTime = pInfo2.UntilTime;
                pi2.Status = pInfo2.Status;
                pi2.cJobs = pInfo2.cJobs;

                // Each pointer is translated from the original buffer address to the copy; null
                // pointers give null strings.
                pi2.szServerName = ReadBufferString(pInfo2.pServerName, dataAddress, pBuffer);
                pi2.szPrinterName = ReadBufferString(pInfo2.pPrinterName, dataAddress, pBuffer);
                pi2.szShareName = ReadBufferString(pInfo2.pShareName, dataAddress, pBuffer);
                pi2.szPortName = ReadBufferString(pInfo2.pPortName, dataAddress, pBuffer);
                pi2.szDriverName = ReadBufferString(pInfo2.pDriverName, dataAddress, pBuffer);
                pi2.szComment = ReadBufferString(pInfo2.pComment, dataAddress, pBuffer);
                pi2.szLocation = ReadBufferString(pInfo2.pLocation, dataAddress, pBuffer);
                pi2.szSepFile = ReadBufferString(pInfo2.pSepFile, dataAddress, pBuffer);
                pi2.szPrintProcessor = ReadBufferString(pInfo2.pPrintProcessor, dataAddress, pBuffer);
                pi2.szDatatype = ReadBufferString(pInfo2.pDatatype, dataAddress, pBuffer);
                pi2.szParameters = ReadBufferString(pInfo2.pParameters, dataAddress, pBuffer);

                // Freed only after all strings have been copied into managed strings.
                Marshal.FreeHGlobal(pBuffer);
            }

            return pi2;
        }

		/// <summary>
		/// Returns one message per status bit set in level 6 data, tested from the lowest bit
		/// upward; for example dwStatus 0x480 gives the offline message then the printing message,
		/// and zero status or a failed read gives an empty list.
		/// </summary>
		public static List<string> GetStatusCollection(string szPrinterName)
		{
			List<string> szStatusCollection = new List<string>();
			byte[] pData = null;
			if (true == GetPrinterData(szPrinterName, 6, out pData) )
			{
				// The status word is copied out of the structure, so the unmanaged copy can be
				// freed before the bits are tested.
				IntPtr pBuffer = Marshal.AllocHGlobal(pData.Length);
				Marshal.Copy(pData, 0, pBuffer, pData.Length);

				PRINTER_INFO_6 pInfo6 = (PRINTER_INFO_6)Marshal.PtrToStructure(
					pBuffer, typeof(PRINTER_INFO_6));

				Marshal.FreeHGlobal(pBuffer);

				if ((pInfo6.dwStatus & PRINTER_STATUS_PAUSED) != 0)
				{
			 		szStatusCollection.Add("The printer is paused.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_ERROR) != 0)
				{
					szStatusCollection.Add("Not used.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_PENDING_DELETION) != 0)
				{
					szStatusCollection.Add("The printer is pending deletion.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_PAPER_JAM) != 0)
				{
					szStatusCollection.Add("Paper is jammed in the printer.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_PAPER_OUT) != 0)
				{
			 		szStatusCollection.Add("The printer is out of paper.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_MANUAL_FEED) != 0)
				{
			 		szStatusCollection.Add("The printer is busy.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_PAPER_PROBLEM) != 0)
				{
					szStatusCollection.Add("The printer has a paper problem.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_OFFLINE) != 0)
				{
					szStatusCollection.Add("The printer is offline.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_IO_ACTIVE) != 0)
				{
					szStatusCollection.Add("The printer is in an active input/output state.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_BUSY) != 0)
				{
					szStatusCollection.Add("The printer is busy.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_PRINTING) != 0)
				{
					szStatusCollection.Add("The printer is printing.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_OUTPUT_BIN_FULL) != 0)
				{
					szStatusCollection.Add("The printer's output bin is full.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_NOT_AVAILABLE) != 0)
				{
					szStatusCollection.Add("The printer is not available for printing.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_WAITING) != 0)
				{
					szStatusCollection.Add("The printer is waiting.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_PROCESSING) != 0)
				{
					szStatusCollection.Add("The printer is processing a command from the SetPrinter function.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_INITIALIZING) != 0)
				{
					szStatusCollection.Add("The printer is initializing.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_WARMING_UP) != 0)
				{
					szStatusCollection.Add("The printer is warming up.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_TONER_LOW) != 0)
				{
					szStatusCollection.Add("The printer is low on toner.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_NO_TONER) != 0)
				{
					szStatusCollection.Add("The printer is out of toner.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_PAGE_PUNT) != 0)
				{
					szStatusCollection.Add("The printer cannot print the current page.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_USER_INTERVENTION) != 0)
				{
					szStatusCollection.Add("The printer has an error that requires the user to do something.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_OUT_OF_MEMORY) != 0)
				{
					szStatusCollection.Add("The printer has run out of memory.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_DOOR_OPEN) != 0)
				{
					szStatusCollection.Add("The printer door is open.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_SERVER_UNKNOWN) != 0)
				{
					szStatusCollection.Add("The printer status is unknown.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_POWER_SAVE) != 0)
				{
					szStatusCollection.Add("The printer is in power save mode.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_SERVER_OFFLINE) != 0)
				{
					szStatusCollection.Add("Server is offline.");
				}
				if ((pInfo6.dwStatus & PRINTER_STATUS_DRIVER_UPDATE_NEEDED) != 0)
				{
					szStatusCollection.Add("Driver update needed");
				}
			}

			return szStatusCollection;
		}

		/// <summary>
		/// Base address of the last buffer filled by GetPrinterData; thread-static so callers on
		/// different threads each keep their own value between GetPrinterData and their
		/// ReadBufferString calls.
		/// </summary>
		[ThreadStatic]
		private static IntPtr lastDataAddress;

		/// <summary>
		/// Turns a pointer into the original GetPrinter buffer into one into the copy by keeping
		/// its offset: with oldBase 0x1000, p 0x1040 and newBase 0x5000 it reads at 0x5040; null p
		/// returns null.
		/// </summary>
		private static string ReadBufferString(IntPtr p, IntPtr oldBase, IntPtr newBase)
		{
			if (p == IntPtr.Zero)
			{
				return null;
			}
			// 64-bit arithmetic keeps the offset exact on both 32- and 64-bit processes;
			// PtrToStringAuto reads the UTF-16 text the wide GetPrinterW entry point wrote.
			return Marshal.PtrToStringAuto(new IntPtr(newBase.ToInt64() + (p.ToInt64() - oldBase.ToInt64())));
		}

		/// <summary>
		/// Get printer data of the given level.
		/// Printer is opened by OpenPrinter() on Windows 5.1/5.2, otherwise by OpenPrinter2()
		/// </summary>
		private static bool GetPrinterData(string szPrinterName, UInt32 level, out byte[] data)
		{
			// result carries the open result first and is then replaced by the second GetPrinter
			// result, so true means both the open and the filled read worked.
			bool result = false;
			data = null;
			IntPtr szBSTR = Marshal.StringToBSTR(szPrinterName);
			IntPtr pHandle = IntPtr.Zero;
			UInt32 cbNeeded = 0;

			// Major 5 with minor 1 or 2 selects OpenPrinter; every other version goes through
			// OpenPrinter2 with options.
			int ver_major = System.Environment.OSVersion.Version.Major;
			int ver_minor = System.Environment.OSVersion.Version.Minor;

			//Windows XP and Windows XP 64 bits / Server 2003
			if( (ver_major == 5) && (ver_minor == 1 || ver_minor == 2) )
			{
				result = OpenPrinter(szBSTR, out pHandle, IntPtr.Zero);
			}
			else
			{
				// The options must live in unmanaged memory for the call, with cbSize set to the
				// marshalled size.
				PRINTER_OPTIONS po = new PRINTER_OPTIONS();
				po.cbSize = (uint)Marshal.SizeOf(typeof(PRINTER_OPTIONS));
				po.dwFlags = PRINTER_OPTION_NO_CACHE;
				IntPtr pPrinterOptions = Marshal.AllocHGlobal(
					Marshal.SizeOf(typeof(PRINTER_OPTIONS)));
				Marshal.StructureToPtr(po, pPrinterOptions, true);

				result = OpenPrinter2(szBSTR, out pHandle, IntPtr.Zero, pPrinterOptions);
				// The options block is needed only during the open call, so it is freed straight
				// after.
				Marshal.FreeHGlobal(pPrinterOptions);
			}

			if (true == result)
			{
				// A one-byte buffer makes this call fail and report the required size in cbNeeded;
				// its return value is not used.
				byte[] pBuffer1 = new byte[1];
				GetPrinter(pHandle, level, pBuffer1, (uint)pBuffer1.Length, ref cbNeeded);

				// The array is sized exactly to what the spooler asked for, so the second call can
				// fill it.
				data = new byte[cbNeeded];
				// Pinning before the call keeps the array at one address, so the address read
				// afterwards is the base the spooler used for the pointers it wrote inside the
				// buffer.
				GCHandle hData = GCHandle.Alloc(data, GCHandleType.Pinned);
				result = GetPrinter(pHandle, level, data, cbNeeded, ref cbNeeded);
				lastDataAddress = hData.AddrOfPinnedObject();
				// After Free the array can move, but lastDataAddress is only used as a number for
				// offset arithmetic in ReadBufferString, never read through.
				hData.Free();

				// The handle is closed only when the open succeeded; data stays null when it
				// failed.
				ClosePrinter( pHandle );
			}

			return result;
		}

        /// <summary>
        /// Builds the printer inventory in two passes: first installed printers with per-user
        /// accounts from each hive's PrinterPorts values, then each user's network connections,
        /// merged by case-insensitive name so a printer appears once.
        /// </summary>
        public static List<PrinterData> GetPrinterDataList(AgentLog Logger)
        {
            PrinterSettings.StringCollection AvailablePrinters = PrinterSettings.InstalledPrinters;
            // Names come from PrinterSettings.InstalledPrinters as seen by the current process.
            List<string> originalPrinters = AvailablePrinters.Cast<string>().ToList();
            // An empty user name here makes GetPrinterList compute IsLocal and add no UserAccount,
            // so the accounts are filled in below.
            List<PrinterData> pdList = new List<PrinterData>( GetPrinterList(originalPrinters, "", Logger) );

            string currentUser = "";
            // The dictionary maps SIDs, used as HKEY_USERS subkeys, to user names.
            Dictionary<string, string> usersNameDict = RegistryUtilReactive.GetUserNameDictionary(out currentUser);

            for (int ii = 0; ii < pdList.Count; ii++)
            {
                foreach (KeyValuePair<string, string> kvpUser in usersNameDict)
                {
                    // Each value name under PrinterPorts is a printer the user has; a
                    // case-insensitive match adds an account for that user.
                    string szSubkey = string.Format("HKEY_USERS\\{0}\\Software\\Microsoft\\Windows NT\\CurrentVersion\\PrinterPorts",
                        kvpUser.Key);

                    string[] szValueNames = RegistryUtilReactive.GetValueNames(szSubkey, out currentUser);

                    if (szValueNames != null)
                    {
                        foreach( string szValueName in szValueNames)
                        {
                            // Users whose name is empty in the dictionary are skipped.
                            if ((string.Compare(pdList[ii].Name, szValueName, true) == 0) &&
                                (string.IsNullOrEmpty(kvpUser.Value) == false) )
                            {
                                UserAccount userAccount = new UserAccount();
                                userAccount.UserName = kvpUser.Value;
                                userAccount.DefaultStatus = false;
                                string szDefaultPrinter;
                                // The default flag is set when the user's default printer name
                                // equals this printer name, ignoring case; the registry is read
                                // again for each match.
                                if (string.Compare(GetDefaultPrinterPerUser(kvpUser.Value, out szDefaultPrinter),
                                    szValueName, true) == 0)
                                {
                                    userAccount.DefaultStatus = true;
                                }
                                pdList[ii].UserAccounts.Add(userAccount);
                            }
                        }
                    }
                }
            }

            foreach( KeyValuePair<string, string> kvpUser in usersNameDict)
            {
                // Each subkey under Printers\Connections is one network printer connection of that
                // user, turned into a UNC name by GetListOfNetworkPrinters.
                string szSubkey = string.Format("HKEY_USERS\\{0}\\Printers\\Connections", kvpUser.Key);
                string[] printerSubKeys = RegistryUtilReactive.GetSubKeys(szSubkey, out currentUser);

                if (printerSubKeys != null)
                {
                    List<string> listOfNetworkPrinters = GetListOfNetworkPrinters(
                        printerSubKeys, Logger);

                    if (listOfNetworkPrinters.Count > 0)
                    {
                        // Passing the user name marks these entries as not local and gives each
                        // one account for that user.
                        List<PrinterData> networkPdList = GetPrinterList(listOfNetworkPrinters, kvpUser.Value, Logger);

                        if ((Logger != null) &&
                            (Logger.IsDebugEnabled == true))
                        {
                            Logger.DebugFormat("GetPrinterDataList: listOfNetworkPrinters: {0}", networkPdList.Count);
                        }

                        foreach (PrinterData networkPd in networkPdList)
                        {
                            bool exist = false;

                            for (int ii = 0; ii < pdList.Count; ii++)
                            {
                                if (string.Compare(networkPd.Name, pdList[ii].Name, true) == 0)
                                {
                                    exist = true;
                                    PrinterData pdTemp = pdList[ii];
                                    // A matched entry is removed and re-added at the end, so
                                    // merged printers move to the end of the list; the break right
                                    // after stops the loop before shifted indices are used.
                                    pdList.RemoveAt(ii);

                                    UserAccount userAccount = new UserAccount();
                                    // The account is merged only when the network entry has
                                    // exactly one, which GetPrinterList adds when a user name is
                                    // given and no error occurred.
                                    if (networkPd.UserAccounts.Count == 1)
                                    {
                                        userAccount.UserName = networkPd.UserAccounts[0].UserName;
                                        userAccount.DefaultStatus = networkPd.UserAccounts[0].DefaultStatus;

                                        // Duplicates are detected by exact, case-sensitive
                                        // user-name equality.
                                        if (pdTemp.UserAccounts.Count == 0 ||
                                            !pdTemp.UserAccounts.Exists(x => x.UserName == userAccount.UserName))
                                        {
                                            pdTemp.UserAccounts.Add(userAccount);
                                        }
                                    }
                                    pdList.Add(pdTemp);
                                    break;
                                }
                            }

                            if( exist == false)
                            {
                                if ((Logger != null) &&
                                    (Logger.IsDebugEnabled == true))
                                {
                                    Logger.DebugFormat("GetPr.CouninterDataList: Add printer {0} ({1})", networkPd.Name, kvpUser.Value);
                                }

                                // Network printers not already listed are added as they are, with
                                // the single account GetPrinterList gave them.
                                pdList.Add(networkPd);
                            }
                        }
                    }
                }
            }

            return pdList;
        }

        /// <summary>
        /// Builds one PrinterData per name from level 2 spooler data, WMI printer and driver rows,
        /// printer-data values and the user's default printer; a printer that throws is left out,
        /// and an exception outside the loop returns the entries built so far.
        /// </summary>
        private static List<PrinterData> GetPrinterList(List<string> listOfIntstalledPriners, string userName, AgentLog Logger)
        {
            List<PrinterData> pdList = new List<PrinterData>();

            try
            {
                ManagementObjectCollection collPrinterCollection = null;

                try
                {
                    // Every Win32_Printer row is fetched once and scanned per printer below; a
                    // failed query leaves the collection null and the status fields keep their
                    // fallback.
                    string strPrinter = string.Format("SELECT name,ExtendedPrinterStatus,printerstatus,WorkOffline from Win32_Printer");
                    ManagementObjectSearcher searcherPrinter = new ManagementObjectSearcher(strPrinter);
                    collPrinterCollection = searcherPrinter.Get();
                }
                catch
                {}

                ManagementObjectCollection collDriver = null;

                try
                {
                    // Driver rows are fetched once as well; a failed query leaves the driver
                    // version and install date empty.
                    string strDriver = string.Format("SELECT name,Version,InstallDate from Win32_PrinterDriver");
                    ManagementObjectSearcher searcherDriver = new ManagementObjectSearcher(strDriver);
                    collDriver = searcherDriver.Get();
                }
                catch
                {}
 
                PrinterSettings pSettings = new PrinterSettings();
                foreach (string prnName in listOfIntstalledPriners)
                {
                    try
                    {
                        if ((Logger != null) &&
                            (Logger.IsDebugEnabled == true))
                        {
                            Logger.DebugFormat("GetPrinterList: processing:{0}", prnName);
                        }

                        PrinterData pd = new PrinterData();
                        pd.Name = prnName;
                        PrinterInfo lpi2 = GetPrinterInfo(prnName);
                        // A null printer name means GetPrinterInfo could not read level 2 data, so
                        // empty fallbacks are used.
                        if (lpi2.szPrinterName != null)
                        {
                            pd.Description = lpi2.szComment;
                            pd.DriverName = lpi2.szDriverName;
                            pd.Location = lpi2.szLocation;
                            pd.NumberOfPrintJobs = (int)lpi2.cJobs;
					        pd.Port = lpi2.szPortName;
                            pd.ServerPath = lpi2.szServerName;
                        }
                        else
                        {
                            if ((Logger != null) &&
                                (Logger.IsDebugEnabled == true))
                            {
                                Logger.DebugFormat("GetPrinterList: printer Info not availaible for:{0}", prnName);
                            }

                            pd.Description = string.Empty;
                            pd.DriverName = string.Empty;
                            pd.Location = string.Empty;
                            pd.NumberOfPrintJobs = 0;
                            pd.Port = string.Empty;
                            pd.ServerPath = string.Empty;
                        }

                        // One PrinterSettings object is reused; setting PrinterName before reading
                        // IsDefaultPrinter makes the flag refer to this printer.
                        pSettings.PrinterName = prnName;
                        pd.IsDefault = pSettings.IsDefaultPrinter;

                        // Entries built for a user's connections are always marked non-local;
                        // otherwise only a 0 from IsPrinterRemote marks a printer local, so both 1
                        // and -1 give false.
                        if (string.IsNullOrEmpty(userName))
                        {
                            if (0 == IsPrinterRemote(prnName))
                            {
                                pd.IsLocal = true;
                            }
                            else
                            {
                                pd.IsLocal = false;
                            }
                        }
                        else
                        {
                            pd.IsLocal = false;
                        }

                        // Status and ExtendedStatus start as PrinterStatus.Error and stay so
                        // unless a WMI row matches below.
                        pd.Status = (int) PrinterStatus.Error;
                        pd.ExtendedStatus = (int) PrinterStatus.Error;
                        pd.WorkOffline = false;

                        pd.Model = "";
                        // Model comes from the printer-data value named exactly "Model", since the
                        // dictionary lookup is case-sensitive.
                        Dictionary<string, object> dictionaryPrinterParameters = GetPrinterParameters(prnName);
                        if( dictionaryPrinterParameters.ContainsKey("Model") )
					    {
						    pd.Model = dictionaryPrinterParameters["Model"].ToString();
					    }

                        if (collPrinterCollection != null)
					    {
						    foreach (ManagementObject objPrn in collPrinterCollection)
						    {
						        try
						        {
							        // A row matches when its name starts with the printer name,
							        // ignoring case, and the first such row wins; a printer named
							        // "Office" therefore takes the row "Office 2" if that row
							        // comes first.
							        if (objPrn.Properties["name"].Value.ToString().
								        IndexOf(prnName, System.StringComparison.OrdinalIgnoreCase) == 0)
							        {
                                        // GetProperty returns null instead of throwing for a
                                        // missing property, so absent fields keep their fallback.
                                        PropertyData property = GetProperty(objPrn.Properties, "printerstatus");
                                        if (property != null)
                                        {
                                            // Convert.ToInt32 turns a null property value into 0.
                                            pd.Status = System.Convert.ToInt32(property.Value);
                                        }
                                        property = GetProperty(objPrn.Properties, "ExtendedPrinterStatus");
                                        if (property != null)
                                        {
								            pd.ExtendedStatus = System.Convert.ToInt32(property.Value);
                                        }
                                        property = GetProperty(objPrn.Properties, "WorkOffline");
                                        if (property != null)
                                        {
                                            pd.WorkOffline = System.Convert.ToBoolean(property.Value);
                                        }
							            break;
							        }
						        }
						        catch (Exception ex)
						        {
							        if ((Logger != null) &&
								        (Logger.IsErrorEnabled == true))
							        {
								        Logger.ErrorFormat("GetPrinterList: exception caught processing collPrinter:{0}",
									        ex.Message);
							        }
						        }
                                    
						    }
					    }

                        pd.Manufacture = string.Empty;
                        pd.DriverVersion = string.Empty;
                        pd.DriverInstallDate = string.Empty;

                        // If DriverName is null or empty, no driver row is searched, so the
                        // driver fields stay empty.
                        if (collDriver != null && !string.IsNullOrEmpty(pd.DriverName))
					    {
						    foreach (ManagementObject objDrv in collDriver)
						    {
						        try
						        {
							        // Driver rows use the same starts-with rule on DriverName, and
							        // the first matching row replaces DriverName with that row's
							        // full name.
							        if (objDrv.Properties["name"].Value.ToString().
								        IndexOf(pd.DriverName, System.StringComparison.OrdinalIgnoreCase) == 0)
							        {
                                        PropertyData property = GetProperty(objDrv.Properties, "name");
                                        if (property != null)
                                        {
								            pd.DriverName = property.Value.ToString();
                                        }
                                        property = GetProperty(objDrv.Properties, "Version");
                                        if (property != null)
                                        {
								            pd.DriverVersion = property.Value.ToString();
                                        }
                                        property = GetProperty(objDrv.Properties, "InstallDate");
                                        if (property != null)
                                        {
								            // The install date is kept as the raw WMI string
								            // without parsing.
								            pd.DriverInstallDate = property.Value.ToString();
                                        }
							            break;
							        }
						        }
						        catch (Exception ex)
						        {
							        if ((Logger != null) &&
								        (Logger.IsErrorEnabled == true))
							        {
								        Logger.ErrorFormat("GetPrinterList: exception caught processing collDriver:{0}",
									        ex.Message);
							        }
						        }
					        }
					    }

                        try
					    {
						    object PnPData = new object();
                            
						    // Manufacturer is read from the PnPData printer-data key and kept only
						    // when it comes back as a string.
						    if (true == GetPrinterInfoFromRegistry(prnName, "PnPData", "Manufacturer", ref PnPData))
						    {
							    if (PnPData.GetType() == typeof(System.String) )
							    {
								    pd.Manufacture = PnPData.ToString();
							    }
						    }
					    }
					    catch (Exception ex)
					    {
						    if ((Logger != null) &&
							    (Logger.IsErrorEnabled == true))
						    {
							    Logger.ErrorFormat("GetPrinterList: exception caught processing PnPData:{0}",
								    ex.Message);
						    }
					    }

   					    try
					    {
						    // A fresh list is set for every printer so GetPrinterDataList can
						    // append accounts to it.
						    pd.UserAccounts = new List<UserAccount>();

						    if (!string.IsNullOrEmpty(userName))
						    {
							    UserAccount userAccount = new UserAccount();
							    userAccount.UserName = userName;
							    userAccount.DefaultStatus = false;
							    string szDefaultPrinter;
							    // The user is marked default when the name read from that user's
							    // Device value equals this printer name, ignoring case.
							    if (string.Compare(GetDefaultPrinterPerUser(userName, out szDefaultPrinter), prnName, true) == 0)
							    {
								    userAccount.DefaultStatus = true;
							    }
							    pd.UserAccounts.Add(userAccount);
						    }
					    }
					    catch (Exception ex)
					    {
						    if ((Logger != null) &&
							    (Logger.IsErrorEnabled == true))
						    {
							    Logger.ErrorFormat("GetPrinterList: exception caught processing user accounts:{0}",
								    ex.Message);
						    }
					    }

                        // A printer is added only if nothing above threw outside the inner try
                        // blocks.
                        pdList.Add(pd);
                    }
                    catch( Exception ex )
                    {
                        if ((Logger != null) &&
                            (Logger.IsErrorEnabled == true))
                        {
                            Logger.ErrorFormat("GetPrinterList: exception caught processing printer:{0}",
                                ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if ((Logger != null) &&
                    (Logger.IsErrorEnabled == true))
                {
                    Logger.ErrorFormat("GetPrinterList: exception caught:{0}", ex.Message);
                }
            }

            return pdList;
        }

		/// <summary>
		/// The collection indexer throws for unknown property names; this wrapper turns any such
		/// exception into null.
		/// </summary>
		private static PropertyData GetProperty(PropertyDataCollection collection, string name)
		{
			PropertyData property = null;

			try
			{
                property = collection[name];
			}
			catch(Exception)
			{}
		
			return property;
		}

        /// <summary>
        /// GetPrinterJobs
        /// </summary>
        public static List<PrintJob> GetPrinterJobs(string printerName, ref string errorMessage)
        {
            errorMessage = "";

            List<PrintJob> printjobList = new List<PrintJob>();

            // Backslashes are doubled and single quotes escaped so the name survives inside the
            // WQL string literal; the trailing '%' makes LIKE match every job name that starts
            // with the printer name, so "\\srv\Office" becomes "\\\\srv\\Office%".
            string subStr = printerName.Replace("\\", "\\\\");
            subStr = subStr.Replace("'", "\\'");
            subStr += '%';

            try
            {
                string strJob = string.Format("SELECT * from Win32_PrintJob WHERE Name LIKE '{0}'", 
                    subStr);
                ManagementObjectSearcher searcherPrinter = new ManagementObjectSearcher(strJob);
                ManagementObjectCollection collPrinterCollection = searcherPrinter.Get();

                foreach (ManagementObject printJob in collPrinterCollection)
                {
                    PrintJob pj = new PrintJob();

                    string name = printJob["Name"].ToString();
                    string[] result = name.Split(new Char[] { ',' });
                    // Win32_PrintJob names are split on commas and the second part parsed as the
                    // job number, so "Office, 12" gives 12; a name without a comma or number
                    // throws and ends the scan.
                    pj.JobNumber = Int32.Parse(result[1].Trim());
                    pj.DocumentName = printJob["Document"].ToString();
                    // Status flags come from a separate System.Printing lookup by printer name and
                    // job number, which walks the server's queues for every job.
                    pj.Status = GetPrintJobStatus(printerName, pj.JobNumber);
                    pj.Owner = printJob["Owner"].ToString();
                    pj.PagesPrinted = System.Convert.ToInt32(printJob["PagesPrinted"]);
                    int pagesToBePrinted = System.Convert.ToInt32(printJob["TotalPages"]);
                    // TotalPages is treated as the pages still to print, so 3 remaining and 2
                    // printed give PagesTotal 5.
                    pj.PagesTotal = pagesToBePrinted + pj.PagesPrinted;
                    pj.SizePrinted = 0;
                    pj.SizeTotal = System.Convert.ToInt32(printJob["Size"]);
                    if (pagesToBePrinted > 0)
                    {
                        // Integer division gives the bytes per remaining page: Size 9000 with 3
                        // remaining gives 3000, then SizeTotal 15000 and SizePrinted 6000 for 5
                        // total and 2 printed; with no remaining pages SizeTotal keeps the raw
                        // size and SizePrinted stays 0.
                        int sizePerPage =  pj.SizeTotal / pagesToBePrinted;
                        pj.SizeTotal = sizePerPage * pj.PagesTotal;
                        pj.SizePrinted = sizePerPage * pj.PagesPrinted;
                    }
                    // The WMI datetime is cut at the '.' so only the fourteen date and time digits
                    // are parsed; the fraction and offset are dropped and the result is written in
                    // round-trip "o" form.
                    object value = printJob["timeSubmitted"];
                    pj.TimeSubmitted = "";
                    if (value != null)
                    {
                        string time = value.ToString();
                        int dotIndex = time.IndexOf('.');
                        if (dotIndex != -1)
                        {
                            time = time.Substring(0, dotIndex);
                        }
                        pj.TimeSubmitted = DateTime.ParseExact(time, "yyyyMMddHHmmss",
                            CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("o");
                    }

                    printjobList.Add(pj); 

                }
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("GetPrinterJobs. Exception: {0}",
                    ex.Message);
            }

            return printjobList;
        }

        /// <summary>
        /// Returns the names of all non-zero PrintJobStatus flags set on the job, in enum order,
        /// for example Paused and Printing give ["Paused", "Printing"]; an empty list means the
        /// queue or job was not found.
        /// </summary>
        private static List<string> GetPrintJobStatus(string printerName, int jobId)
        {
            List<string> jobStatus = new List<string>();
            PrinterInfo pi2 = GetPrinterInfo(printerName);
            // The print server is the one named in the printer's level 2 data.
            PrintServer ps = new PrintServer(pi2.szServerName);
            PrintQueueCollection pqc = ps.GetPrintQueues();

            foreach (PrintQueue pq in pqc)
            {
                pq.Refresh();
                // Queues are matched by exact, case-sensitive full name, so printerName must be
                // spelled as the queue reports it.
                if (pq.FullName == printerName)
                {
                    PrintJobInfoCollection jobs = pq.GetPrintJobInfoCollection();
                    foreach (PrintSystemJobInfo job in jobs)
                    {
                        if (job.JobIdentifier == jobId)
                        {
                            Array values = Enum.GetValues(typeof(PrintJobStatus));
                            foreach (PrintJobStatus val in values)
                            {
                                // Zero is skipped because any status ANDed with zero equals zero,
                                // which would add the zero-valued name for every job.
                                if ((int)val != 0 && (job.JobStatus & val) == val)
                                    jobStatus.Add(val.ToString());
                            }
                        }
                    }
                }
            }
            return jobStatus;
        }

        /// <summary>
        /// Finds the job on the printer's server and applies the action, returning the job's state
        /// flag read right after; false comes back when the queue or job is not found, the action
        /// is unknown, or an exception sets errorMessage.
        /// </summary>
        public static bool ApplyJobAction(string printerName, int jobId, JobAction jobAction, 
            ref string errorMessage)
        {
            bool returnValue = false;
            errorMessage = "";

            try
            {
                PrinterInfo pi2 = GetPrinterInfo(printerName);

                PrintServer ps = new PrintServer(pi2.szServerName);
                PrintQueueCollection pqc = ps.GetPrintQueues();

                foreach (PrintQueue pq in pqc)
                {
                    pq.Refresh();
                    // Only the first queue whose full name matches exactly is searched; the break
                    // after the inner loop ends the scan even when the job was not found there.
                    if (pq.FullName == printerName)
                    {
                        PrintJobInfoCollection jobs = pq.GetPrintJobInfoCollection();
                        foreach (PrintSystemJobInfo job in jobs)
                        {
                            if (job.JobIdentifier == jobId)
                            {
                                switch (jobAction)
                                {
                                    case JobAction.CancelJob:
                                        job.Cancel();
                                        // Cancel counts as done when the job is either being
                                        // deleted or already deleted.
                                        returnValue = job.IsDeleting;
                                        if (returnValue == false)
                                        {
                                            returnValue = job.IsDeleted;
                                        }
                                        break;
                                    case JobAction.PauseJob:
                                        job.Pause();
                                        returnValue = job.IsPaused;
                                        break;
                                    case JobAction.RestartJob:
                                        job.Restart();
                                        returnValue = job.IsRestarted;
                                        break;
                                    case JobAction.ResumeJob:
                                        job.Resume();
                                        // Resume counts as done when the job no longer reports
                                        // paused.
                                        returnValue = (job.IsPaused == false);
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            }
                        }

                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }

            return returnValue;
        }

        /// <summary>
        /// Runs a printui.dll command line; PrintTestPage uses it with a test-page command.
        /// </summary>
        [DllImport("printui.dll", EntryPoint = "PrintUIEntryW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void PrintUIEntryW(IntPtr hwnd, IntPtr hinst, [MarshalAs(UnmanagedType.LPWStr)] string lpszCmdLine, int nCmdShow);

        public static bool ChangeDefaultPrinter(string printerName)
        {
            return SetDefaultPrinter(printerName);
        }

        /// <summary>
        /// Tries removing a printer connection first; if that fails, opens the printer with the
        /// access mask in PRINTER_DEFAULTS and deletes it as a local printer, setting errorMessage
        /// with the Win32 code when deletion fails.
        /// </summary>
        public static bool DeletePrinter(string printerName, ref string errorMessage)
        {
            bool result = false;

            result = DeletePrinterConnection(printerName);

            if (false == result)
            {
                IntPtr hPrinter = IntPtr.Zero;
                errorMessage = "";

                PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
                // The access mask is passed to OpenPrinter through PRINTER_DEFAULTS, which
                // DeletePrinter needs for the open to allow deletion.
                defaults.DesiredAccess = 0xf000c;
                defaults.pDatatype = IntPtr.Zero;
                defaults.pDevMode = IntPtr.Zero;
                IntPtr pPrinterDefaults = Marshal.AllocHGlobal(
                    Marshal.SizeOf(typeof(PRINTER_DEFAULTS)));
                Marshal.StructureToPtr(defaults, pPrinterDefaults, true);

                IntPtr szBSTR = Marshal.StringToBSTR(printerName);

                if (OpenPrinter(szBSTR, out hPrinter, pPrinterDefaults))
                {
                    // Binds to the extern DeletePrinter(IntPtr), not this method, because the
                    // argument is an IntPtr.
                    result = DeletePrinter(hPrinter);
                    if (false == result)
                    {
                        int iError = Marshal.GetLastWin32Error();
                        errorMessage = string.Format("Cannot delete printer {0} (Error {1})",
                            printerName, iError);
                    }

                    ClosePrinter(hPrinter);
                }
                else
                {
                    int iError = Marshal.GetLastWin32Error();

                }
                // The defaults block is freed whether or not the open succeeded.
                Marshal.FreeHGlobal(pPrinterDefaults);

            }

            return result;
        }

        /// <summary>
        /// Adds a connection for the calling user and returns false with the Win32 error code in
        /// errorMessage when it fails; errorMessage is left unchanged on success.
        /// </summary>
        public static bool MapNetworkPrinter(string printerName, ref string errorMessage)
        {
            bool result = true;
            int error = ERROR_NONE;

            if (false == AddPrinterConnection(printerName))
            {
                error = Marshal.GetLastWin32Error();
                errorMessage = string.Format("Cannot add printer {0} (Error {1})",
                    printerName, error);

                result = false;
            }

            return result;
        }

		/// <summary>
		/// Reads one printer-data value under keyName into valueData by registry type; returns
		/// false and leaves valueData unchanged when the printer cannot be opened, the value is
		/// missing, or its type is not handled, such as a multi-string.
		/// </summary>
		public static bool GetPrinterInfoFromRegistry(string printerName, string keyName,
			string valueName, ref object valueData)
        {
			bool result = false;

			IntPtr hPrinter = IntPtr.Zero;
			IntPtr szBSTR = Marshal.StringToBSTR(printerName);
			if (OpenPrinter(szBSTR, out hPrinter, IntPtr.Zero))
			{
				UInt32 pType = 0;
				UInt32 cbNeeded = 0;
				UInt32 ret;

				// A null buffer with size 0 makes this a size probe that returns ERROR_MORE_DATA
				// and the byte count when the value exists.
				ret = GetPrinterDataEx(hPrinter, keyName, valueName, ref pType, null, 0, ref cbNeeded);

				// Any other return code, such as a missing value, skips the read and keeps result
				// false.
				if(ERROR_MORE_DATA == ret)
				{
					byte[] pData;
					pData = new byte[cbNeeded];
					if(ERROR_NONE == GetPrinterDataEx(hPrinter, keyName, valueName, ref pType, pData, cbNeeded, ref cbNeeded) )
					{
						RegistryUtil.RegType privRegType;
						privRegType = (RegistryUtil.RegType)pType;
						switch(privRegType)
						{
							case RegistryUtil.RegType.REG_SZ:
							case RegistryUtil.RegType.REG_EXPAND_SZ:
								// String data is decoded as UTF-16 here, unlike the ASCII decoding
								// in GetPrinterParameters, and trailing nulls are trimmed.
								valueData = System.Text.Encoding.Unicode.GetString(pData);
								char[] charsToTrim = {'\0'};
								valueData = valueData.ToString().Trim(charsToTrim);        
								result = true;
								break;
							case RegistryUtil.RegType.REG_BINARY:
								valueData = pData;
								result = true;
								break;
							case RegistryUtil.RegType.REG_DWORD:
								valueData = System.BitConverter.ToUInt32(pData, 0); 
								result = true;
								break;
							case RegistryUtil.RegType.REG_QWORD:
								valueData = System.BitConverter.ToUInt64(pData, 0); 
								result = true;
								break;
						}
					}
				}
				
				ClosePrinter(hPrinter);
			}

			return result;
		}

        /// <summary>
        /// Asks printui.dll to print a test page for the named printer; returns true in every case,
        /// and a non-zero last error only changes errorMessage.
        /// </summary>
        public static bool PrintTestPage(string printerName, ref string errorMessage)
        {
            bool returnValue = true;
            errorMessage = "No errors";

            // Double quotes are removed from the name so it cannot end the quoted argument early.
            string command = string.Format(@"/k /q /n ""{0}""", printerName.Replace("\"", ""));
            PrintUIEntryW(IntPtr.Zero, IntPtr.Zero, command, 0x00000000);
            int iError = Marshal.GetLastWin32Error();
            if (iError != 0)
            {
                errorMessage = string.Format("Print Test Page failed. Last error code {0}",
                    iError);
            }

            return returnValue;
        }

        /// <summary>
        /// Sets another user's default printer in that user's registry hive: the printer's
        /// PrinterPorts entry supplies the port part, "Device" under the Windows key is written as
        /// name plus that part, and each session default's Device value is removed.
        /// </summary>
        public static bool SetDefaultPrinterPerUser(string userName, string printerName, out string returnMessage)
        {
            bool returnValue = true;

            string sid = GetUserSidByUserName(userName, out returnMessage);
            if (string.IsNullOrEmpty(sid) == true)
            {
                returnMessage = "User Name in not correct";
                returnValue = false;
            }
            else
            {
                string subKey = string.Format("HKEY_USERS\\{0}\\{1}", sid,
                "Software\\Microsoft\\Windows NT\\CurrentVersion\\PrinterPorts");

                Microsoft.Win32.RegistryValueKind returnType;
                object returnData;
                bool returnResult;

                returnResult = RegistryUtilReactive.GetValueData(subKey, printerName, out returnType, out returnData, out returnMessage);
                if (returnResult == true)
                {
                    string szData = returnData.ToString();
                    // The port part ends at the last ':', so "winspool,Ne01:,15,45" keeps
                    // "winspool,Ne01:" and Device becomes "Office,winspool,Ne01:" for printer
                    // Office.
                    int i = szData.LastIndexOf(':');
                    if (i == -1)
                    {
                        // Without a ':', the part ends before the first comma after "winspool,",
                        // so "winspool,LPT,15,45" keeps "winspool,LPT"; if no such comma exists
                        // nothing is written.
                        i = szData.IndexOf(',', "winspool,".Length);
                        if (i > 0)
                        {
                            i--;
                        }
                    }
                    if (i != -1)
                    {
                        szData = szData.Substring(0, i + 1);
                        subKey = string.Format("HKEY_USERS\\{0}\\{1}", sid,
                            "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows");
                        returnResult = RegistryUtilReactive.SetValueData(subKey, "Device",
                            string.Format("{0},{1}", printerName, szData), out returnMessage);
                        if (returnResult == false)
                        {
                            returnValue = false;
                        }

                        if (returnValue == true)
                        {
                            // subKey still names the Windows key here, so this targets its
                            // SessionDefaultDevices subkeys; failures while deleting are only
                            // reported in sessionMessage, which is discarded.
                            subKey = subKey + "\\SessionDefaultDevices";
                            string sessionMessage;
                            string[] printerSubKeys = RegistryUtilReactive.GetSubKeys(subKey, out sessionMessage);

                            if (printerSubKeys != null)
                            {
                                foreach (string printerName1 in printerSubKeys)
                                {
                                    string sessionSubKey = subKey + "\\" + printerName1;
                                    RegistryUtilReactive.DeleteValue(sessionSubKey, "Device", out sessionMessage);
                                }
                            }

                        }

                    }

                }
                else
                {
                    returnValue = false;
                }

            }

            return returnValue;

        }

        /// <summary>
        /// Returns the user's default printer name from the Device value under the Windows key, for
        /// example "Office" from "Office,winspool,Ne01:"; returns "" when the user is unknown, the
        /// value is missing, or it is not a plain string.
        /// </summary>
        public static string GetDefaultPrinterPerUser(string userName, out string returnMessage)
        {
            string returnValue = "";

            string sid = GetUserSidByUserName(userName, out returnMessage);
            if (string.IsNullOrEmpty(sid) == true)
            {
                returnMessage = "User Name in not correct";
            }
            else
            {
                string subKey = string.Format("HKEY_USERS\\{0}\\{1}", sid,
                "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows");

                object returnData;
                RegistryValueKind returnType;
                if (RegistryUtilReactive.GetValueData(subKey, "Device", out returnType, out returnData, out returnMessage) == true)
                {
                    if (RegistryValueKind.String == returnType)
                    {
                        returnValue = returnData.ToString();
                        int i = returnValue.IndexOf(',');
                        if (i != -1)
                        {
                            returnValue = returnValue.Substring(0, i);
                        }
                    }
                }
                else
                {
                    returnMessage = "Cannot get default printer name";
                }
            }

            return returnValue;
        }

		/// <summary>
		/// Returns the SID of the first user whose name equals userName exactly, case included, or
		/// null when none matches.
		/// </summary>
		public static string GetUserSidByUserName(string userName, out string returnMessage)
		{
			Dictionary<string, string> dictionary = RegistryUtilReactive.GetUserNameDictionary(out returnMessage);

			return dictionary.Where(e => e.Value == userName).Select(p => p.Key).FirstOrDefault();
		}

		/// <summary>
		/// Turns connection subkey names into UNC names by dropping empty comma-separated parts and
		/// putting a backslash after the first remaining part, so ",,srv,Office" becomes
		/// "\\srv\Office".
		/// </summary>
		public static List<string> GetListOfNetworkPrinters(string[] printerSubKeys, AgentLog Logger)
		{
			List<string> listOfNetworkPrinters = new List<string>();

			foreach(string printerSubKey in printerSubKeys)
			{
				string[] parts = printerSubKey.Split(new char[] {','});

				string qualifiedPrinterName = "\\\\";
				bool first = true;
				foreach (string str in parts)
				{
					string szPart = str.Trim();
					

					if (!string.IsNullOrEmpty(szPart))
					{
						qualifiedPrinterName += szPart;
						if (first == true)
						{
							first = false;
							qualifiedPrinterName += "\\";
						}
					}
				}

				if ((Logger != null) &&
					(Logger.IsDebugEnabled == true))
				{
					Logger.DebugFormat("GetListOfNetworkPrinters: {0})", qualifiedPrinterName);
				}

				listOfNetworkPrinters.Add(qualifiedPrinterName);
			}

			return listOfNetworkPrinters;
		}

		#endregion
	}
}
