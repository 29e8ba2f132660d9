// Stand-in for the Windows Update Agent COM API: the update catalog that takes the place of the agent's data store.
//
// The file named by the environment variable WUA_CATALOG (Catalog.PathVariable). Attributes marked * are required;
// flags are "1"/"true", anything else or absent is false; enum values drop the interop prefix, first listed is the default.
// <Catalog RebootPending=>                          flag, set by an install that needs a reboot
//   <Update Id=* Revision="int" Title= Description= Severity= (MsrcSeverity) Date=* (LastDeploymentChangeTime, xs:dateTime)
//           Deadline="xs:dateTime" Type="Software|Driver" Installed= Downloaded= AutoSelectOnWebSites= Mandatory=
//           Uninstallable= EulaAccepted= MaxDownloadSize="bytes" RebootBehavior="NeverReboots|AlwaysRequiresReboot|CanRequestReboot"
//           UserInput= (CanRequestUserInput) Impact="Normal|Minor|RequiresExclusiveHandling"
//           InstallResult="Succeeded|SucceededWithErrors|Failed|Aborted" (what an install of it ends with) HResult="0x8024...">
//     <KB>5001234</KB>  <Supersedes>update id</Supersedes>  <MoreInfoUrl>url</MoreInfoUrl>  <Language>en</Language>
//     <Eula>text</Eula>                              without it the update counts as EULA-accepted
//     <Category Id= Name= Type="Product|UpdateClassification|..."> <Category .../> (its parent) </Category>
//     <Content Url= />                               one per download file
//     <Update ... />                                 a bundled update, same shape
//   </Update>
//   <History UpdateID=* Date=* Result=* />          Result as InstallResult; oldest first, installs append here
//   <Service Id= Url= />                            a registered update service
// </Catalog>
using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace WUApiLib
{
    public static class Catalog
    {
        /// <summary>Environment variable that holds the catalog file path.</summary>
        public const string PathVariable = "WUA_CATALOG";

        internal const int E_FAIL = unchecked((int)0x80004005);
        internal const int WU_E_INVALID_CRITERIA = unchecked((int)0x80240032);

        /// <summary>
        /// Reads the catalog afresh; any failure surfaces as a COMException, as the agent's own errors do.
        /// </summary>
        internal static XDocument Load()
        {
            var path = Environment.GetEnvironmentVariable(PathVariable);
            try
            {
                return XDocument.Load(path);
            }
            catch (Exception e)
            {
                throw Error(E_FAIL, "Update catalog '" + path + "' (" + PathVariable + ") could not be read: " + e.Message);
            }
        }

        /// <summary>
        /// Applies a change to the catalog as it is on disk now and writes it back.
        /// </summary>
        internal static void Change(Action<XElement> change)
        {
            var catalog = Load();
            change(catalog.Root);
            catalog.Save(Environment.GetEnvironmentVariable(PathVariable));
        }

        internal static COMException Error(int hresult, string message)
        {
            return new COMException(string.Format("Exception from HRESULT: 0x{0:X8}. {1}", hresult, message), hresult);
        }
    }
}
