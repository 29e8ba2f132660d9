/*
 * Declares an asset collector registered under the WsusScanner collector type, together with the
 * update record, enums and static helpers around it. GetAssetDiscoData always hands back an empty
 * holder. Each static helper returns a fixed value whatever its arguments, so results never depend
 * on the installed updates or on any file.
 */
using System;
using System.Collections.Generic;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework.AssetDiscovery
{
    public class WUAScanner : BaseAssetCollector
    {
        public static string ServiceFileName = "";

        public static string AssetFileName = "";
        /// <summary>
        /// Private, so only code inside this class can create an instance; it passes the
        /// WsusScanner type to the base collector.
        /// </summary>
        private WUAScanner()
            : base(AssetDiscoFactory.AssetCollectorType.WsusScanner)
        {
        }
        /// <summary>
        /// Wraps an empty list, so the returned holder has zero entries.
        /// </summary>
        public override T_CimHolder GetAssetDiscoData()
        {
            List<T_CimData> phyCimList = new List<T_CimData>();

            return new T_CimHolder(phyCimList.ToArray());
        }

        /// <summary>
        /// The attribute lets serializers that require it write the struct's fields.
        /// </summary>
        [Serializable]
        public struct UpdateInfo
        {
            public string Title;

            public string Description;

            public string[] Products;

            public string[] KBArticleIDs;

            public string[] MoreInfoURLs;

            /// <summary>
            /// Computed, not stored: every instance reports CriticalUpdates, whatever
            /// CategoryString holds.
            /// </summary>
            public Category Category
            {
                get { return Category.CriticalUpdates; }
            }

            public string CategoryString;

            public bool IsInstalled;

            public UpdateStatus Status;

            public DateTime ReleaseDate;

            /// <summary>
            /// Nullable, unlike ReleaseDate, so an update can lack this date.
            /// </summary>
            public DateTime? Date;

            public string UpdateID;

            public string StatusString
            {
                get { return ""; }
            }

            public string ReleaseDateUTCString
            {
                get { return ""; }
            }

            public string DateUTCString
            {
                get { return ""; }
            }
        }

        /// <summary>
        /// Installed is 0, so NotInstalled is 1 and All is 2.
        /// </summary>
        public enum UpdateSearchFlag
        {
            Installed = 0,
            NotInstalled,
            All
        }

        /// <summary>
        /// Values run from 0 to 11 in declared order, with ThirdParty as 11.
        /// </summary>
        public enum Category
        {
            CriticalUpdates = 0,
            DefinitionUpdates,
            Drivers,
            FeaturePacks,
            SecurityUpdates,
            ServicePacks,
            Tools,
            UpdateRollups,
            Updates,
            Unknown,
            Upgrade,
            ThirdParty
        }

        public enum UpdateStatus
        {
            /// <summary>
            /// As the zero value, this is the Status of a default UpdateInfo.
            /// </summary>
            NotInstalled = 0,
            Installed,
            InstalledWithError,
            Uninstalled,
            UninstalledWithError,
            Aborted,
            Failed,
            NotStarted, 
            InProgress
        }

        public static Category ConvertStringToCategory(string category)
        {
            return Category.CriticalUpdates;
        }

        public static string ConvertCategoryToString(Category category)
        {
            return "";
        }

        public static string ConvertUpdateStatusToString(UpdateStatus status)
        {
            return "";
        }

        /// <summary>
        /// Returns a new empty array for every flag, so callers loop over nothing but never receive
        /// null.
        /// </summary>
        public static UpdateInfo[] GetUpdates(UpdateSearchFlag searchFlag)
        {
            return new UpdateInfo[0];
        }

        /// <summary>
        /// Reports a match for any two arrays, including null or arrays of different lengths.
        /// </summary>
        public static bool CompareUpdateInfo(UpdateInfo[] updatesA, UpdateInfo[] updatesB)
        {
            return true;
        }

        /// <summary>
        /// Writes nothing to filename.
        /// </summary>
        public static void SerializeObject(string filename, UpdateInfo[] objectToSerialize)
        {
          
        }

        /// <summary>
        /// Returns an empty array whether or not the file exists.
        /// </summary>
        public static UpdateInfo[] DeSerializeObject(string filename)
        {
            return new UpdateInfo[0];
        }
    }
}
