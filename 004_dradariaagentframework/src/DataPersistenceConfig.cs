#pragma warning disable CS1591
using System;
using dradaria.agent.framework.Configuration;

namespace dradaria.agent.framework
{
    /// <summary>
    /// Limits of the offline cache of task results that DataPersistenceManager keeps while the
    /// server is unreachable (DataPersistenceConfig.xml in ../config).
    /// </summary>
    [ConfigurationFile("DataPersistenceConfig.xml", "../config")]
    public class DataPersistenceConfig : ConfigurationFile
    {
        /// <summary>
        /// New: old cache files are deleted to make room; Newest: the new data is dropped.
        /// </summary>
        public enum DropPolicy
        {
            New,
            Newest
        }

        public enum DiskSpaceUnit
        {
            MB,
            Percent
        }

        public static DataPersistenceConfig Instance
        {
            get { return instance; }
        }

        private static readonly DataPersistenceConfig instance = new DataPersistenceConfig();

        private DataPersistenceConfig()
        {
            this.Load();
        }

        [ConfigurationItem] public DropPolicy CachePolicy = DropPolicy.New;
        /// <summary>
        /// Relative to the binaries' folder.
        /// </summary>
        [ConfigurationItem] public string CacheLocation = "../cache";
        /// <summary>
        /// Free space to keep on the cache drive.
        /// </summary>
        [ConfigurationItem] public DiskSpaceUnit CacheDiskSpaceUnitMin = DiskSpaceUnit.MB;
        [ConfigurationItem] public int CacheDiskSpaceMin = 100;
        /// <summary>
        /// Most space the cache may take.
        /// </summary>
        [ConfigurationItem] public DiskSpaceUnit CacheDiskSpaceUnitMax = DiskSpaceUnit.MB;
        [ConfigurationItem] public int CacheDiskSpaceMax = 500;
        /// <summary>
        /// Minutes of data kept.
        /// </summary>
        [ConfigurationItem] public int CacheDataWindow = 1440;
        [ConfigurationItem] public int DataBlockSize = 50;
        [ConfigurationItem] public int MaxQueueSize = 200;
    }
}
