/*
 * Holds the values Json.NET reads from the EDR discovery file, all kept as strings.
 */
namespace dradaria.agent.Lwt
{
    public class DiscoveryJson
    {
        public string third_party_version;
        public string third_party_agent_id;
        public string go_module_version;
        public string reboot_required;
        public string console_url;
    }
}
