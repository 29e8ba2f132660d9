/*
 * Names the cim_virtual_server_specification table with five server columns and an empty key
 * array.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VirtualServerSpecification
    {
        public const string TABLE_NAME = "cim_virtual_server_specification";

        public static readonly string[] VIRTUALSERVER_SPECIFICATION_FIELDS = {
            SERVERTYPE,
            SERVERIP,
            MANAGEMENTADRESS,
            ADDITIONALINFO,
            ISMANAGEDBYANOTHERSERVER
        };
        
        /// <summary>
        /// Empty rather than null, so iterating it yields nothing and no column is listed as a key.
        /// </summary>
        public static readonly CimKey[] VIRTUALSERVER_SPECIFICATION_KEYS = {
        };          
                  
        public const string SERVERTYPE = "servertype";
        public const string SERVERIP = "serverip";
        /// <summary>
        /// The constant is spelled MANAGEMENTADRESS while its column string is managementaddress.
        /// </summary>
        public const string MANAGEMENTADRESS    = "managementaddress";
        public const string ADDITIONALINFO  = "additionalinfo";
        public const string ISMANAGEDBYANOTHERSERVER   = "ismanagedbyanotherserver";
    }
    
}
