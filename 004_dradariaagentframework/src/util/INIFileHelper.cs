/*
 * Reads and writes keys in an INI file by calling the Win32 profile functions in kernel32 through
 * P/Invoke. The target file is whatever path FileName holds at the time of each call. Reads go
 * into a byte buffer sized by BufferLen and are decoded as Windows-1252 text. Writes pass strings
 * straight through to WritePrivateProfileString.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace dradaria.agent.framework.util
{
	public class INIFileHelper
	{
		// Reference to Logger used by INIFile
		private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(INIFileHelper)), null, null);
		
		/// <summary>
		/// A console entry point that writes three keys into one section at a hard-coded path, then
		/// blocks until a line of input is read.
		/// </summary>
		private class Test
		{
			static void Main(string[] args)
			{
				string filePath = @"C:\SomeDirectoryThatDoesntExist\whatever.ini";
				INIFileHelper iniFile = new INIFileHelper(filePath);
			
				iniFile.WriteValue("MySection", "MyKey1", "MyValue1");
				iniFile.WriteValue("MySection", "MyKey2", "MyValue2");
				iniFile.WriteValue("MySection", "MyKey3", "MyValue3");

				System.Console.WriteLine("Done");
				System.Console.ReadLine();
			}
		}

		/// <summary>
		/// With the default ANSI marshalling, these imports bind to the A variants of the profile
		/// functions. That is why read results come back as single-byte characters in a byte array.
		/// </summary>
		[DllImport("kernel32", SetLastError=true)]
		private static extern int WritePrivateProfileString(
			string pSection,
			string pKey,
			string pValue,
			string pFile);

		[DllImport("kernel32", SetLastError = true)]
        private static extern int WritePrivateProfileStruct(
			string pSection,
			string pKey,
			string pValue,
			int pValueLen,
			string pFile);

		[DllImport("kernel32", SetLastError=true)] 
		private static extern int GetPrivateProfileString(
			string pSection,
			string pKey,
			string pDefault,
			byte[] prReturn,
			int pBufferLen,
			string pFile);

		[DllImport("kernel32", SetLastError = true)]
		private static extern int GetPrivateProfileStruct(
			string pSection,
			string pKey,
			byte[] prReturn,
			int pBufferLen,
			string pFile);

		/// <summary>
		/// Size in bytes of the buffer each read allocates. Values longer than this come back cut
		/// short to fit.
		/// </summary>
		int m_bufferLen = 256;
		private string m_fileName;

		public INIFileHelper(string fileName)
		{
			m_fileName = fileName;
		}

		public string FileName
		{
			set
			{
				m_fileName = value;
			}

			get
			{
				return m_fileName;
			}
		}

		/// <summary>
		/// Values are clamped to the range 1 to 32767. For example, 50000 is stored as 32767, and 0
		/// or any negative value is stored as 1.
		/// </summary>
		public int BufferLen
		{
			set
			{
				if(value > 32767)
				{
					m_bufferLen = 32767;
				}
				else if(value < 1)
				{
					m_bufferLen = 1;
				}
				else
				{
					m_bufferLen = value;
				}
			}

			get
			{
				return m_bufferLen;
			}
		}

		private string GetString(
			string sectionName,
			string key,
			string defaultValue)
		{
			string returnedString = defaultValue;
			// A new buffer is made on every call from the current BufferLen, so changing BufferLen
			// affects the next read.
			byte[] bytesReturned = new byte[m_bufferLen];

			try
			{
				int size = INIFileHelper.GetPrivateProfileString(
					sectionName,
					key,
					defaultValue,
					bytesReturned,
					m_bufferLen,
					m_fileName);

				// size is the count of characters copied, which excludes the terminating null.
				// TrimEnd removes any null characters still left in that span.
				returnedString = System.Text.Encoding.GetEncoding(1252).GetString(bytesReturned, 0, size).TrimEnd('\0');
			}
			catch(Exception)
			{
				// If any exception occurs, it is logged and swallowed, and the caller gets
				// defaultValue back.
				if(Logger.IsErrorEnabled)
				{
					Logger.ErrorFormat("GetString: unable to read ini file. Section = {0}, Key = {1}, FileName = {2}"
						, sectionName, key, m_fileName);
				}
			}
			return returnedString;
		}

		/// <summary>
		/// Passes an empty default, so a missing key returns an empty string rather than null. This
		/// overload has no try block, so exceptions reach the caller.
		/// </summary>
		private string GetString(
			string sectionName,
			string key)
		{
			string returnedString = null;
			byte[] bytesReturned = new byte[m_bufferLen];

			int size = INIFileHelper.GetPrivateProfileString(
				sectionName,
				key,
				"",
				bytesReturned,
				m_bufferLen,
				m_fileName);

				returnedString = System.Text.Encoding.GetEncoding(1252).GetString(bytesReturned, 0, size).TrimEnd('\0');

			return returnedString;
		}

		public string ReadValue(
			string sectionName,
			string key,
			string defaultValue)
		{
			return GetString(sectionName, key, defaultValue);
		}

		public string ReadValue(
			string sectionName,
			string key)
		{
			return GetString(sectionName, key);
		}

		public void WriteValue(
			string sectionName,
			string key,
			string value)
		{
			// The return value of the Win32 call is discarded, so a failed write gives no signal
			// to the caller.
			INIFileHelper.WritePrivateProfileString(sectionName, key, value, m_fileName);
		}

		public void WriteValue(
			string sectionName,
			string key,
			int value)
		{
			INIFileHelper.WritePrivateProfileString(sectionName, key, value.ToString(), m_fileName);
		}
	}
}
