using System;

#region using

using System.IO;
using System.Security.Cryptography;
using System.Text;
using log4net;

#endregion

namespace dradaria.agent.framework.util {
	/// <summary>
	/// Both methods return the 16-byte MD5 digest as uppercase hex pairs joined by dashes, for
	/// example "D4-1D-..." (47 characters), and return null on any failure instead of throwing.
	/// </summary>
	public class MD5Helper {

		/// <summary>
		/// This function returns the MD5 encoded string given an original string
		/// </summary>
		/// <param name="original_string"></param>
		/// <returns></returns>

		public static string encodeString(string original_string, IAgentLog logger = null){
			// Stays null if hashing throws, so callers must treat null as a failure.
			string result = null;

			try {
				// Encoding.Default is the machine's ANSI code page, so the same text can hash
				// differently on machines with other code pages. A null input throws and ends up
				// as null.
				using (MD5 md5 = new MD5CryptoServiceProvider()) {

					// Convert the string to an array of bytes.
					byte[] encodedBytes = Encoding.Default.GetBytes(original_string);

					// Get the bytes of the string
					byte[] hash = md5.ComputeHash(encodedBytes);

					// Convert the array of bytes to a string
					result =  BitConverter.ToString(hash);
				}
			}
			catch (Exception e) {
                if(logger != null && logger.IsErrorEnabled)
				    logger.ErrorFormat("MD5Helper.encodeString: exception caught: {0}", e.Message);
				result =  null;
			}

			return result;
		}

		/// <summary>
		/// This function encodes a file with MD5CryptoServiceProvider
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static string encodeFile(string fileName, AgentLog logger = null){
				
			string result = null;

			try {
				// Hashes the stream without loading the whole file; a missing or locked file lands
				// in the catch and gives null.
				using (FileStream fs = File.OpenRead(fileName)) {
					using(MD5 md5 = new MD5CryptoServiceProvider()) {
						result = BitConverter.ToString(md5.ComputeHash(fs));
					}
				}
			}
			catch(Exception e){
                if (logger != null && logger.IsErrorEnabled)
                    logger.ErrorFormat("MD5Helper.encodeFile: exception caught: {0}", e.Message);
				result =  null;
			}
			return result;
		}
	}
}
