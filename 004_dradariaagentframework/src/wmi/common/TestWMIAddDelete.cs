namespace dradaria.agent.framework.wmi.common
{
    public class TestWMIAddDelete
    {
        static void Main(string[] args)
        {
            string nameSpace1;
            string nameSpace2;
            string className;
            string displayName = "displayName";
            nameSpace1 = "root\\SecurityCenter2";
            nameSpace2 = "root\\SecurityCenter";
            className = "AntiVirusProduct";
            // Registers the same product in both security center namespaces, SecurityCenter2 first
            // and then the older SecurityCenter, each with the matching type value.
            WMIHelper.AddWMIEntry(displayName, "Endpoint Security Manager", className, nameSpace1, WMIHelper.WMISecurityCenterType.SecurityCentre2);
            WMIHelper.AddWMIEntry(displayName, "Endpoint Security Manager", className, nameSpace2, WMIHelper.WMISecurityCenterType.SecuriryCentre);
        }
    }
}
