using System;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace dradaria.agent.framework.Configuration
{
	class ProtectXMLConfigFile
	{
        #region Private Attributes

		/// <summary>
		/// Save file encryption in a separate key
		/// </summary>
		static byte[] s_aditionalEntropy = { 0, 0, 0, 0, 0 };
		static string extension = ".dat";
        //This is a static single instance of AgentLog for complete
        //dradaria.agent.framework.
        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(ProtectXMLConfigFile)));

        #endregion

        #region Public Methods
		/// <summary>
		/// Unencrypts current configuration file.
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="filename"></param>
		public static void UnProtectFile(string filepath, string filename)
		{
			// The path and name are joined as given, so filepath must already end with a
			// separator.
			String encFile = filepath + filename;    
			String ext = Path.GetExtension(encFile);
			// The comparison is ordinal and case-sensitive, so ".DAT" is rejected.
			if (!ext.Equals(extension))
			{
				throw new FileLoadException("Invalid extension(expecting *" + extension + "):" + ext);
			}

			if (!File.Exists(encFile))
			{
				throw new FileNotFoundException(encFile);
			}
			try
			{
				byte[] origfile = ReadFile(encFile);
				byte[] plainBytes = Unprotect(origfile);
				// The ".dat" file is overwritten in place with the decrypted bytes, so the name
				// keeps its ".dat" extension after decryption.
				WriteFile(encFile, plainBytes);
			}
			catch (Exception e)
			{
				Logger.Error("ProtectXMLConfigFile:UnProtectFile: Data was not unencrypted. An error occurred.", e);
				throw e;
			}
		}
		/// <summary>
		/// Encrypts current configuration file.
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="filename"></param>
		public static void ProtectFile(string filepath, string filename)
		{
			string encFile = filepath + filename;

            if (!File.Exists(encFile))
            {
                throw new FileNotFoundException(encFile);
            }

			try
			{
				byte[] origfile = ReadFile(encFile);
				byte[] protectedBytes = Protect(origfile);
				// Writes to a new "<name>.dat" file; the plain original is left as it is, and an
				// existing ".dat" copy is replaced.
				WriteFile(encFile + extension, protectedBytes);
        }
			catch (Exception e)
			{
				Logger.Error("ProtectXMLConfigFile:ProtectFile: Data was not encrypted. An error occurred.", e);
				throw e;
			}

		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Reads filename with path into c# byte[]
		/// </summary>
		/// <param name="filenameWithPath"></param>
		/// <returns></returns>
		private static byte[] ReadFile(string filenameWithPath)
		{
			FileStream stream = null;
			try
			{
				stream = File.OpenRead(filenameWithPath);
				byte[] bytes = ReadFully(stream, stream.Length);
				return bytes;
			}
			catch (Exception e)
			{
				Logger.Error("ProtectXMLConfigFile:ReadFile: an error occurred.", e);
				throw e;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		/// <summary>
		/// Write c# byte[] to filename with path
		/// </summary>
		/// <param name="filenameWithPath"></param>
		/// <param name="originalBytes"></param>
		private static void WriteFile(string filenameWithPath, byte[] originalBytes)
		{
			FileStream fs = null;
			try
			{
                // The check avoids building the message string when debug logging is off.
                if (Logger.IsDebugEnabled)
			    {
				    Logger.Debug("ProtectXMLConfigFile:WriteFile:" + filenameWithPath);
			    }
				fs = File.Create(filenameWithPath);
				BinaryWriter writer = new BinaryWriter(fs);
				writer.Write(originalBytes);
				// Closing the writer flushes it before the stream is closed; the second close in
				// finally does no harm.
				writer.Close();
                fs.Close();
			}
			catch (Exception e)
			{
				Logger.Error("ProtectXMLConfigFile:WriteFile: an error occurred.", e);
				throw e;
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
		}


		/// <summary>
		/// Encrypts the specified data.
		/// </summary>
		/// <param name="data">Data to be encrypted</param>
		/// <returns>Protected file</returns>
		private static byte[] Protect(byte[] data)
		{
			try
			{
				// Protect and Unprotect must pass the same entropy and scope; a ".dat" file made
				// by one user can only be opened by that same Windows user.
				return ProtectedData.Protect(data, s_aditionalEntropy, DataProtectionScope.CurrentUser);
			}
			catch (CryptographicException e)
			{
				Logger.Error("ProtectXMLConfigFile:Protect:Data was not encrypted. An error occurred.", e);
				throw e;
			}
		}

		/// <summary>
		/// Decrypts the protected data.
		/// </summary>
		/// <param name="data">Encrypted file</param>
		/// <returns>Unprotected file</returns>
		private static byte[] Unprotect(byte[] data)
		{
			try
			{
				// Fails with CryptographicException for data from another user, other entropy, or
				// a file that was never protected.
				return ProtectedData.Unprotect(data, s_aditionalEntropy, DataProtectionScope.CurrentUser);
			}
			catch (CryptographicException e)
			{
				Logger.Error("ProtectXMLConfigFile:Unprotect:Data was not unencrypted. An error occurred.", e);
				throw e;
			}
		}

		/// <summary>
		/// Reads data into a complete array, throwing an EndOfStreamException
		/// if the stream runs out of data first, or if an IOException
		/// naturally occurs.
		/// </summary>
		/// <param name="stream">The stream to read data from</param>
		/// <param name="initialLength">The initial buffer length</param>
		private static byte[] ReadFully(Stream stream, long initialLength)
		{
			try
			{
				// reset read buffer
				if (initialLength < 1)
				{
					// A zero length, as with some non-seekable streams, falls back to a 32 KB
					// starting buffer.
					initialLength = 32768;
				}

				byte[] buffer = new byte[initialLength];
				int read = 0;

				int chunk;
				while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
				{
					read += chunk;

					// if we've reached the end of our buffer, check to see if there's
					// any more information
					if (read == buffer.Length)
					{
						// A full buffer may just match the file size; reading one more byte tells
						// the end apart from more data before the buffer grows.
						int nextByte = stream.ReadByte();

						// end of stream?
						if (nextByte == -1)
						{
							return buffer;
						}

						// otherwise, grow the buffer
						byte[] newBuffer = new byte[buffer.Length * 2];
						Array.Copy(buffer, newBuffer, buffer.Length);
						newBuffer[read] = (byte)nextByte;
						buffer = newBuffer;
						// The extra byte already read is counted here, so the next Read continues
						// after it.
						read++;
					}
				}

				// the buffer is now too big. shrink it
				byte[] ret = new byte[read];
				Array.Copy(buffer, ret, read);
				return ret;
			}
			catch (Exception e)
			{
                Logger.Error("ProtectXMLConfigFile:ReadFully:Error when reading file", e);
                throw e;
			}
		}
		#endregion
    }
}
