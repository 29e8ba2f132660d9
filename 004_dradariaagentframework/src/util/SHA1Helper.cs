using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// SHA1 hashing helper class
    /// </summary>
    public class SHA1Helper
    {
        #region public_functions
        /// <summary>
        /// class method to to produce a encoded characters from a given character.
        /// </summary>
        /// <param name="original_string">Unencoded character</param>
        /// <returns>encoded characters</returns>
        public static string encodeString(string original_string, IAgentLog logger=null)
        {
            string encodedData = null;
            try
            {
                using (SHA1 SHA1hasher = new SHA1CryptoServiceProvider())
                {
                    // Encoding.Default is the machine's ANSI code page, so the same string can
                    // hash differently on machines with other code pages.
                    byte[] SHA1data = System.Text.Encoding.Default.GetBytes(original_string);
                    byte[] result = SHA1hasher.ComputeHash(SHA1data);

                    // The hash keeps the dashes, as in "AB-CD-...", unlike the file checksum
                    // helpers, which strip them by default.
                    encodedData = BitConverter.ToString(result);
                }
            }
            catch (Exception ex)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("SHA1Helper.encodeFile: exception caught: {0}", ex.Message);
                }
                // Any failure, including a null original_string, yields null rather than an
                // exception.
                encodedData = null;
            }
            return encodedData;
        }
        /// <summary>
        /// Compute the sha1 checksum of a file. The checksum will not show dashes.
        /// </summary>
        /// <param name="fileName">The file to compute the checksum of.</param>
        /// <returns>The checksum without the dashes</returns>
        public static string ComputeFileChecksum(String fileName, IAgentLog logger = null)
        {
            return ComputeFileChecksum(fileName, false, logger);
        }

        public static string encodeFile(string fileName, IAgentLog logger=null)
        {
            // Same result as ComputeFileChecksum with no dashes; both overloads delegate to the
            // same method.
            return ComputeFileChecksum(fileName, false, logger);
        }
        /// <summary>
        /// Compute the sha1 checksum of a file.
        /// </summary>
        /// <param name="fileName">The file to compute the checksum of.</param>
        /// <param name="showDashes">If true the checksum will show the dashes.</param>
        /// <returns></returns>
        public static String ComputeFileChecksum(String fileName, bool showDashes, IAgentLog logger=null) 
        {
            String sha1 = null;
            try
            {
                //This c# uses using because it guarantees the close of the file operation. using will clean everything inside the bracket when it exits the bracket.
                using (FileStream fileStream = File.OpenRead(fileName))
                {
                    using (SHA1 sha = new SHA1CryptoServiceProvider())
                    {
                        // BitConverter gives uppercase hex pairs joined by dashes, 59 characters
                        // for the 20 byte hash, or 40 once the dashes are removed.
                        sha1 = BitConverter.ToString(sha.ComputeHash(fileStream));
                    }
                }
            }
            catch (Exception ex)
            {
                if(logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("SHA1Helper.ComputeFileChecksum: exception caught: {0}", ex.Message);
                }
                // Open or read errors yield null, so callers must treat null as failure;
                // VerifySha1 does.
                sha1 = null;
            }
            
            //This removes the dashes if showDashes is false.
            if (!showDashes && sha1 != null)
            {
                sha1 = sha1.Replace("-", "");
            }
            return sha1;
        }

        #endregion

        public static bool VerifySha1(String targetFile, String taskSha1Digest, AgentLog Logger)
        {
            // Always compares the dashless form, so the expected digest must be stripped of dashes
            // too before comparison.
            String downloadedFileSha1Digest = ComputeFileChecksum(targetFile, false, Logger);
            if (string.IsNullOrEmpty(downloadedFileSha1Digest))
            {
                // Logged without checking IsErrorEnabled, so Logger must not be null here, since
                // no null check is made.
                Logger.ErrorFormat("Failed to  obtain checksum of file: {0}... continuing", targetFile);
                return false;
            }
            if (Logger.IsInfoEnabled)
            {
                Logger.InfoFormat("File checksum: {0}", downloadedFileSha1Digest);
            }

            if (string.IsNullOrEmpty(taskSha1Digest))
            {
                Logger.ErrorFormat("Failed to obtain ServiceToDll checksum of file: {0}... continuing", targetFile);
                return false;
            }
            //remove dashes from sha1 - because windows hexadecimal representation contains dashes and is uppercase
            //Linux hexadecimal representation is in lower case and does not have dashes. 
            taskSha1Digest = taskSha1Digest.Replace("-", "").ToUpper();
            Logger.InfoFormat("Task checksum: {0}", taskSha1Digest);

            Logger.InfoFormat("Checksum of downloaded file is {0}", downloadedFileSha1Digest);
            // The compare already ignores case, so ToUpper above only affects the logged form.
            if (String.Compare(taskSha1Digest, downloadedFileSha1Digest, true) != 0)
            {
                Logger.ErrorFormat("Failed to download update of file:[{0}]. Checksum failed, expected check sum is: {1}... continuing ", targetFile, taskSha1Digest);
                return false;
            }

            return true;
        }
    }
}
