/*
 * Names the windows_lync table with eight columns, namely name, description, version, license and
 * four role columns, all listed in FIELDS and keyed on name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WindowsLync
    {
        public const string TABLE_NAME = "windows_lync";

        public const string FIELD_LYNCNAME = "name";
        public const string FIELD_LYNCDESCRIPTION = "description";
        public const string FIELD_LYNCVERSION = "lyncversion";
        public const string FIELD_LYNCLICENSE = "lynclicense";
        /// <summary>
        /// The four role constants FIELD_EDGE, FIELD_FRONT, FIELD_END and FIELD_MEDIATION map to
        /// edgerole, frontrole, endrole and mediationrole.
        /// </summary>
        public const string FIELD_EDGE = "edgerole";
        public const string FIELD_FRONT = "frontrole";
        public const string FIELD_END = "endrole";
        public const string FIELD_MEDIATION = "mediationrole";

        public static readonly string[] FIELDS =
        {
            FIELD_LYNCNAME,
            FIELD_LYNCDESCRIPTION,
            FIELD_LYNCVERSION,
            FIELD_LYNCLICENSE,
            FIELD_EDGE,
            FIELD_FRONT,
            FIELD_END,
            FIELD_MEDIATION
        };

        public static readonly CimKey[] KEYS =
        {
            new CimKey(FIELD_LYNCNAME, true)
        };
    }
}
