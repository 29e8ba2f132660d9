using System;
using System.Collections.Generic;

namespace PatchErrorCode
{
    /// <summary>
    /// The Windows Update Agent error codes (WU_E_*, with their wuerror.h texts) that searches,
    /// downloads, cache copies and installs end with, and the servicing (CBS_E_*) and system codes
    /// an install or cache copy can end with.
    /// </summary>
    public class WuaErrorCodes
    {
        internal static readonly Dictionary<int, string> Codes = new Dictionary<int, string>
        {
            { unchecked((int)0x80004005), "E_FAIL Unspecified error." },
            { unchecked((int)0x80070002), "ERROR_FILE_NOT_FOUND The system cannot find the file specified." },
            { unchecked((int)0x800F0803), "CBS_E_INVALID_PARAMETER invalid method argument" },
            { unchecked((int)0x800F0804), "CBS_E_OPEN_FAILED the update could not be found or could not be opened" },
            { unchecked((int)0x800F0808), "CBS_E_IMAGE_NOT_ACCESSIBLE the image location specified could not be accessed" },
            { unchecked((int)0x800F081F), "CBS_E_SOURCE_MISSING source for package or file not found, ResolveSource() unsuccessful" },
            { unchecked((int)0x80240001), "WU_E_NO_SERVICE Windows Update Agent was unable to provide the service." },
            { unchecked((int)0x8024000B), "WU_E_CALL_CANCELLED Operation was cancelled." },
            { unchecked((int)0x8024000E), "WU_E_XML_INVALID Windows Update Agent found invalid information in the update's XML data." },
            { unchecked((int)0x80240016), "WU_E_INSTALL_NOT_ALLOWED Operation tried to install while another installation was in progress or the system was pending a mandatory restart." },
            { unchecked((int)0x80240017), "WU_E_NOT_APPLICABLE Operation was not performed because there are no applicable updates." },
            { unchecked((int)0x8024001E), "WU_E_SERVICE_STOP Operation did not complete because the service or system was being shut down." },
            { unchecked((int)0x8024001F), "WU_E_NO_CONNECTION Operation did not complete because the network connection was unavailable." },
            { unchecked((int)0x80240020), "WU_E_NO_INTERACTIVE_USER Operation did not complete because there is no logged-on interactive user." },
            { unchecked((int)0x80240021), "WU_E_TIME_OUT Operation did not complete because it timed out." },
            { unchecked((int)0x80240022), "WU_E_ALL_UPDATES_FAILED Operation failed for all the updates." },
            { unchecked((int)0x80240024), "WU_E_NO_UPDATE There are no updates." },
            { unchecked((int)0x8024002E), "WU_E_WU_DISABLED Access to an unmanaged server is not allowed." },
            { unchecked((int)0x80240031), "WU_E_INVALID_FILE The file is in the wrong format." },
            { unchecked((int)0x80240032), "WU_E_INVALID_CRITERIA The search criteria string was invalid." },
            { unchecked((int)0x80240034), "WU_E_DOWNLOAD_FAILED Update failed to download." },
            { unchecked((int)0x80240FFF), "WU_E_UNEXPECTED An operation failed due to reasons not covered by another error code." },
            { unchecked((int)0x8024200B), "WU_E_UH_INSTALLERFAILURE The installer failed to install (uninstall) one or more updates." },
            { unchecked((int)0x8024402C), "WU_E_PT_WINHTTP_NAME_NOT_RESOLVED The proxy server or target server name cannot be resolved." },
            { unchecked((int)0x80244022), "WU_E_PT_HTTP_STATUS_SERVICE_UNAVAIL Same as HTTP status 503 - the service is temporarily overloaded." },
            { unchecked((int)0x80246002), "WU_E_DM_INCORRECTFILEHASH A download manager operation could not be completed because the file digest was not recognized." },
            { unchecked((int)0x80246003), "WU_E_DM_UNKNOWNALGORITHM A download manager operation could not be completed because the file metadata requested an unrecognized hash algorithm." },
            { unchecked((int)0x80246005), "WU_E_DM_NONETWORK A download manager operation could not be completed because the network connection was unavailable." },
            { unchecked((int)0x80246007), "WU_E_DM_NOTDOWNLOADED The update has not been downloaded." },
            { unchecked((int)0x8024600A), "WU_E_DM_DOWNLOADLOCATIONCHANGED A download must be restarted because the location of the source of the download has changed." },
            { unchecked((int)0x8024600B), "WU_E_DM_CONTENTCHANGED A download must be restarted because the update content changed in a new revision." }
        };

        /// <summary>
        /// Summary: the code as "0x8024XXXX" (the form Installer.ErrorRequiresRecache looks up);
        /// detail: its name and text.
        /// </summary>
        public void TranslateError(int hresult, out string summary, out string detail)
        {
            summary = string.Format("0x{0:X8}", hresult);
            if (!Codes.TryGetValue(hresult, out detail))
            {
                detail = "Unknown error";
            }
        }

        /// <summary>
        /// The same for the code an error message names; a message that names none gives an empty
        /// summary and the message as detail.
        /// </summary>
        public void TranslateError(string message, out string summary, out string detail)
        {
            var code = ErrorHandler.ExtractCOMException(message);
            if (code.Length == 0)
            {
                summary = string.Empty;
                detail = message;
                return;
            }
            TranslateError(unchecked((int)Convert.ToUInt32(code, 16)), out summary, out detail);
        }
    }
}
