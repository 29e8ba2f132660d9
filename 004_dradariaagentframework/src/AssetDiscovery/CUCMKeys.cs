/*
 * Describes the Cucmdiscovery table, which has a name column, a version column and an index
 * column, and declares the index column as its key.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public static class CUCMKeys
    {
        public const string TABLE_NAME = "Cucmdiscovery";

        public const string FIELD_CUCMNAME = "ccmName";
        public const string FIELD_CUCMVERSION = "ccmVersion";
        /// <summary>
        /// This column text is the plain Index, the same text MIBKeys and PhyEntityKeys use for
        /// their own index columns.
        /// </summary>
        public const string FIELD_CUCMINDEX = "Index";

        public static readonly string[] FIELDS = new string[]
        {
            FIELD_CUCMINDEX,
            FIELD_CUCMNAME,
            FIELD_CUCMVERSION
        };
        /// <summary>
        /// The key is the index alone; name and version are not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_CUCMINDEX,true)
        };
    }
}
