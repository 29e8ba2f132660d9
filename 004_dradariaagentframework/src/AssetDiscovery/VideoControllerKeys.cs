/*
 * Describes the VideoController table's four columns and keys its rows on the controller ID.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static  class VideoControllerKeys
    {
        public const string TABLE_NAME = "VideoController";

        public const string FIELD_VIDEO_CONTROLLER_ID = "VideoControllerID";
        public const string FIELD_ADAPTER_RAM = "AdapterRAM";
        public const string FIELD_NAME = "Name";
        public const string FIELD_DESCRIPTION = "Description";

        public static readonly string[] FIELDS = new string[]
        {
            FIELD_VIDEO_CONTROLLER_ID,
            FIELD_ADAPTER_RAM,
            FIELD_NAME,
            FIELD_DESCRIPTION
        };
        /// <summary>
        /// The key is the controller ID alone; Name and Description are not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_VIDEO_CONTROLLER_ID, true)
        };
    }
}
