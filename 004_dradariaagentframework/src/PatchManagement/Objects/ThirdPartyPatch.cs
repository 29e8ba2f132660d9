using System;
using System.Globalization;
using System.Linq;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    public partial class ThirdPartyPatch
    {
        private readonly string _name;
        private readonly string _displayName;
        private readonly string _vendorGuid;
        private readonly string _vendorName;
        private readonly string _productName;
        private readonly string _productGuid;
        private string _title;

        //patch information
        private readonly string _installerGuid;
        private readonly string _installerPlatform;
        private readonly string _installerUrl;
        private readonly string _installerFilename;
        private readonly string _installerSize;
        private readonly string _installedVersion;
        private readonly string _latestVersion;
        private readonly string _languagesSupported;
        private string _mergedStringsForDto;
        private readonly string _description;
        private readonly string _infoUrl;
        private readonly string _eula;
        private readonly string _superseding;
        private readonly bool _rebootRequired;
        private readonly bool _removeable;
        private readonly bool _exclusiveInstall;
        private readonly bool _isInstalled;
        private readonly DateTime? _installedDate;
        private DateTime _releaseDate;
        private readonly string _registryKeyName;

        /// <summary>
        /// Builds the patch from a catalog element's attributes. Every attribute read here must
        /// exist, because a missing one gives a null lookup and throws. The three flags must be
        /// "True" or "False" text, otherwise Convert.ToBoolean throws.
        /// </summary>
        public ThirdPartyPatch(System.Xml.XmlAttributeCollection col, string vendorName)
        {
            _vendorName = vendorName;
            _vendorGuid = col["Vendor"].InnerText;   // The Id of the product vendor, to distinguish between different products from the same vendor
            _productName = col["Product_Name"].InnerText;   // The name of the application
            _productGuid = col["Product_GUID"].InnerText;
            _name = col["Name"].InnerText;
            _title = col["Title"].InnerText;
            _description = col["Description"].InnerText;
            _installedVersion = col["InstalledVersion"].InnerText;   // The version of the application that is currently installed on the system, if any. This element is empty if the application is not currently installed.
            _latestVersion = col["LatestVersion"].InnerText;   // The version of the application that is currently available for download.
            _eula = col["EULA"].InnerText;   // The end-user license agreement associated with the application if any

            _infoUrl = col["InfoURL"].InnerText;    // A link to additional product-specific information

            _rebootRequired = System.Convert.ToBoolean(col["RestartBehaviour"].InnerText);   // Does the application typically require a reboot after it is applied?
            _removeable = System.Convert.ToBoolean(col["Removeable"].InnerText);   // Can the application be uninstalled after it is installed?
            _exclusiveInstall = System.Convert.ToBoolean(col["MustBeInstalledExclusively"].InnerText);   // Can the application be installed at the same time as other patches?

            // These lines are all for the inner installer for the package - as some applications are bundled in a bootstrapper
            _installerGuid = col["installer"].InnerText;
            _installerUrl = col["installer_url"].InnerText;
            _installerFilename = col["installer_filename"].InnerText;
            _installerSize = col["installer_size"].InnerText;
            _installerPlatform = col["installer_platform"].InnerText;

            _installedDate = ConvertToInstalledDate(col["DateInstalled"].InnerText);   // The date the current version of the product was installed on the system
            _releaseDate = ConvertToReleasedDate(col["DateReleased"].InnerText);   // The official release date of the current product version

            _superseding = col["superseding"].InnerText;   // a list of the specific product versions that this patch is designed to replace. If there are multiple entries, this is to be considered an “or” evaluation, i.e. the patch supersedes version 1 or version 2 or version 4 of the product.
            _languagesSupported = col["languagesSupported"].InnerText;
            _registryKeyName = col["RegistryKeyName"].InnerText;

            // Platform "32" and "64" get an (x86) or (x64) suffix so both builds of one product
            // have different titles. Any other value leaves the name without a suffix.
            if (_installerPlatform == "32")
            {
                _displayName = _name + " (x86)";
            }
            else if (_installerPlatform == "64")
            {
                _displayName = _name + " (x64)";
            }
            else
            {
                _displayName = _name;
            }

            var nvi = NormalizedVersion.Parse(_installedVersion);
            var nvl = NormalizedVersion.Parse(_latestVersion);
            // The patch counts as installed when the installed version is at least the latest one.
            // For example, installed 10.2.0 against latest 10.1.5 is installed, and 10.1.4 is not.
            _isInstalled = nvi >= nvl;

            MergeStrings();
        }

        public PatchMetadata GetPatchMetadata()
        {
            var patch = new PatchMetadata
            {
                Title = string.Format("{0} {1}", _displayName, _latestVersion),
                IsInstalled = _isInstalled,
                Guid = _installerGuid,
                Product = _productName,
                ProductGuid = _productGuid,
                ThirdPartyName = _name,
                Description = _description,
                InfoUrls = _infoUrl,
                UninstallSupported = _removeable,
                Eula = _eula,
                ExclusiveInstall = _exclusiveInstall,
                RestartBehaviour = _rebootRequired == true ? "Always Requires Reboot" : "Never Reboots",
                Classification = Mngr.ThirdParty,
                ClassificationGuid = Mngr.ThirdPartyClassificationUuid,
                Severity = "Unspecified",
                LanguagesSupported = _languagesSupported,
                IsThirdParty = true,
                Removable = true,
                InstalledDate = !_isInstalled ? null : _installedDate,
                CreationDate = _releaseDate.ToString("yyyy-MM-dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo) + " +0000",
                SupersedingUpdates = _superseding
            };

            patch.AddProduct(GetProductMetadata());

            string[] urls = _installerUrl.Split(',');
            string[] filenames = _installerFilename.Split(',');
            string[] sizes = _installerSize.Split(',');

            // String.Split always returns at least one element, so this branch always runs. An
            // empty installer_url gives a single file entry with an empty URL.
            if (urls.Length > 0)
            {
                int totalSize = 0;
                patch.IndexedFileInfo = new System.Collections.Generic.List<IndexedFileInfo>();
                for (int i = 0; i < urls.Length; i++)
                {
                    var fileInfo = new IndexedFileInfo
                    {
                        Index = i + 1,
                        DownloadUrl = urls[i],
                    };

                    // A filename is assigned only when one exists at the same position. Missing
                    // entries leave Filename unset.
                    if (i < filenames.Length)
                    {
                        fileInfo.Filename = filenames[i];
                    }

                    try
                    {
                        // A missing or non-numeric size, including an index past the end of sizes,
                        // is skipped: that file's size stays unset and is left out of the total.
                        // For example, sizes "100,abc" over three URLs give a total of 100.
                        var size = Int32.Parse(sizes[i]);
                        fileInfo.SizeNeededInBytes = size;
                        totalSize += size;
                    }
                    catch
                    {
                        // no-op
                    }

                    patch.IndexedFileInfo.Add(fileInfo);
                }

                patch.SizeNeededInBytes = totalSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                patch.SizeNeededInBytes = "0";
            }
            return patch;
        }

        public ProductMetadata GetProductMetadata()
        {
            var product = new ProductMetadata
            {
                Id = _productGuid,
                Name = _productName,
                Parent = new ProductMetadata
                {
                    Id = _vendorGuid,
                    Name = _vendorName,
                    Parent = null,
                }
            };

            return product;
        }

        public string RegistryKeyName { get { return _registryKeyName; } }
        public string InstallerUrl { get { return _installerUrl; } }
        public string PatchGuid { get { return _installerGuid; } }
        public string Title { get { return string.Format("{0} {1}", _displayName, _latestVersion); } }
        public string Name { get { return _name; } }
        public string InstalledVersion { get { return _installedVersion; } }
        public string LatestVersion { get { return _latestVersion; } }
        public string MergedStringsForDto { get { return _mergedStringsForDto; } }
        public DateTime? InstalledDate { get { return _installedDate; } }
        public DateTime ReleaseDate { get { return _releaseDate; } }

        /// <summary>
        /// Produces "&lt;guid&gt;&lt;*&gt;&lt;title&gt;&lt;*&gt;&lt;*&gt;&lt;Installed|Not
        /// Installed&gt;". The separators, including the empty field between the doubled
        /// "&lt;*&gt;", must stay as they are for whatever splits this string.
        /// </summary>
        private void MergeStrings()
        {
            _mergedStringsForDto = _installerGuid;
            _mergedStringsForDto += String.Format("<*>{0} {1}", _displayName, _latestVersion);
            _mergedStringsForDto += String.Format("<*><*>{0}", _isInstalled ? "Installed" : "Not Installed");
        }

        /// <summary>
        /// An unparsable release date falls back to the current local time, so a patch always has a
        /// CreationDate.
        /// </summary>
        private static DateTime ConvertToReleasedDate(string date)
        {
            var parsedDate = StringToDate(date);
            if (!parsedDate.HasValue)
                parsedDate = DateTime.Now;

            return parsedDate.Value;
        }

        /// <summary>
        /// Unlike the release date, an unparsable install date stays null.
        /// </summary>
        private static DateTime? ConvertToInstalledDate(string date)
        {
            return StringToDate(date);
        }

        /// <summary>
        /// The format string is chosen from the input itself, and parsing uses the invariant
        /// culture. Any failure is logged and returns null.
        /// </summary>
        private static DateTime? StringToDate(string date)
        {
            try
            {
                var formatString = GetDateTimeFormatString(date);
                return DateTime.ParseExact(date, formatString,
                    CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                ThirdPartyMngr.Instance.Logger.WarnFormat("[ThirdPartyPatch] Failed when parsing datetime string \"{0}\", cause: {1}",
                    date, ex);
            }

            return null;
        }

        private static bool IsColon(char c)
        {
            return c == ':';
        }

        /// <summary>
        /// The invariant date, month first, with as many time parts as the text has colons:
        /// "3/7/2024", "03/07/2024 14:05" or "3/7/2024 14:05:09".
        /// </summary>
        private static string GetDateTimeFormatString(string date)
        {
            switch (date.Count(IsColon))
            {
                case 0:
                    return "M/d/yyyy";
                case 1:
                    return "M/d/yyyy H:mm";
                default:
                    return "M/d/yyyy H:mm:ss";
            }
        }
    }
}
