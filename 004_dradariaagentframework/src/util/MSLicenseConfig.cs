/*
 * Loads license entries from LicenseConfig.xml in the application base directory into two static
 * tables, once, when the singleton is first created. One table maps each release ID to a
 * LicenseInfo; the other maps each ID to its registry path and from there to three named values
 * used for probing. Both loaders read the same Release elements by child position and return an
 * exception message instead of throwing. Callers get the shared dictionaries themselves, so every
 * caller sees the same instances.
 */
using System.Collections.Generic;
using System.Xml;
using dradaria.utils.commonutil;
using log4net;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// License config utility to retrieve keys
    /// </summary>
    public class MSLicenseConfig
    {

        #region Member Data Fields
        /// <summary>
        /// Static fields initialize in textual order, so these tables, Logger and ErrorMessage are
        /// ready before the instance field below runs the constructor that fills them; declaring
        /// instance above them would leave the tables null during loading.
        /// </summary>
        private static Dictionary<string, LicenseInfo> MSLicenseList = new Dictionary<string, LicenseInfo>();
        private static Dictionary<string, Dictionary<string, Dictionary<string, string>>> MSLicenseListProbe = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(MSLicenseConfig)), null, null);
        private static string ErrorMessage = null;
        /// <summary> MS License config instance. </summary>
        private static readonly MSLicenseConfig instance = new MSLicenseConfig();
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for Singleton
        /// </summary>
        MSLicenseConfig() 
        { 
            // Both loads parse the file separately; ErrorMessage keeps the second load's result,
            // which is null when that load succeeded.
            ErrorMessage = ReadConfig();
            ErrorMessage = ReadConfigProbe();
        }

        /// <summary>
        /// MSLicenseConfig Instance.
        /// </summary>
        public static MSLicenseConfig Instance
        {
            get { return instance; }
        }

        #endregion

        /// <summary>
        /// Read MS License Configuration from Config XML file
        /// 
        /// Advantages: Avoid any code change when adding license for other supported products (registry)
        /// </summary>
        /// <returns>Exception Message</returns>
        private static string ReadConfig()
        {
            string strErrorMessage = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                string path = System.AppDomain.CurrentDomain.BaseDirectory;
                // Release elements are found at any depth. Children are read by index: 0 ID, 1
                // display name, 2 license value, 3 registry path, 4 product ID value name, 5
                // product name value name. An XML comment inside Release counts as a child and
                // shifts these indexes.
                doc.Load(path + "LicenseConfig.xml");
                XmlNodeList releases = doc.GetElementsByTagName("Release");
                // The table is cleared only after the file has loaded, so a failed Load leaves its
                // earlier contents.
                MSLicenseList.Clear();
                LicenseInfo license = null;

                foreach (XmlNode node in releases)
                {
                    license = new LicenseInfo();
                    license.ID = node.ChildNodes.Item(0).InnerText;
                    license.DisplayName = node.ChildNodes.Item(1).InnerText;
                    license.LicenseValue = node.ChildNodes.Item(2).InnerText;
                    license.RegistryPath = node.ChildNodes.Item(3).InnerText;
                    license.ProductIDValueName = node.ChildNodes.Item(4).InnerText;
                    license.ProductNameValueName = node.ChildNodes.Item(5).InnerText;
                    // A Release with fewer than six children (Item returns null) or a repeated ID
                    // throws and ends the loop; entries already added remain, and the exception
                    // message is returned.
                    MSLicenseList.Add(license.ID, license);
                }

                doc = null;
            }
            catch (System.Exception ex)
            {
                strErrorMessage = ex.Message;
            }
            return strErrorMessage;
        }

        private static string ReadConfigProbe()
        {
            string strErrorMessage = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                string path = System.AppDomain.CurrentDomain.BaseDirectory;
                doc.Load(path + "LicenseConfig.xml");
                XmlNodeList releases = doc.GetElementsByTagName("Release");
                MSLicenseListProbe.Clear();
                LicenseInfo license = null;
                Dictionary<string, Dictionary<string, string>> kvp = null;
                Dictionary<string, string> license1 = null;

                foreach (XmlNode node in releases)
                {
                    license1 = new Dictionary<string, string>();
                    kvp = new Dictionary<string, Dictionary<string, string>>();
                    // The LicenseInfo here only supplies the ID key.
                    license = new LicenseInfo();
                    license.ID = node.ChildNodes.Item(0).InnerText;
                    license.DisplayName = node.ChildNodes.Item(1).InnerText;
                    license.LicenseValue = node.ChildNodes.Item(2).InnerText;
                    license.RegistryPath = node.ChildNodes.Item(3).InnerText;
                    license.ProductIDValueName = node.ChildNodes.Item(4).InnerText;
                    license.ProductNameValueName = node.ChildNodes.Item(5).InnerText;
                    // Children A, N, V, P, X, Y give MSLicenseListProbe[A][P], which holds V under
                    // KEY_DIGITAL_ID, X under KEY_PRODUCT_ID and Y under KEY_PRODUCT_NAME; each ID
                    // gets exactly one registry path.
                    license1.Add(RegistryConstants.KEY_DIGITAL_ID, node.ChildNodes.Item(2).InnerText);
                    license1.Add(RegistryConstants.KEY_PRODUCT_ID, node.ChildNodes.Item(4).InnerText);
                    license1.Add(RegistryConstants.KEY_PRODUCT_NAME, node.ChildNodes.Item(5).InnerText);
                    kvp.Add(node.ChildNodes.Item(3).InnerText, license1);
                    MSLicenseListProbe.Add(license.ID, kvp);
                }

                doc = null;
            }
            catch (System.Exception ex)
            {
                strErrorMessage = ex.Message;
            }
            return strErrorMessage;
        }

        public LicenseInfo GetKeyLocationHelper(string CurrentDisplayName)
        {
            LicenseInfo retInfo = new LicenseInfo();

            // With an empty table a blank LicenseInfo is returned. Otherwise the argument is
            // looked up among the ID keys, not display names, and an ID that was not loaded throws
            // KeyNotFoundException.
            if (MSLicenseList.Count > 0)
            {
                retInfo = MSLicenseList[CurrentDisplayName];
            }

            return retInfo;
        }

        public Dictionary<string, LicenseInfo> GetFullLicenseList()
        {
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                // The stored load error is logged on every call, and the table, possibly partial,
                // is still returned.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("GetFullLicenseList: Exception : {0}", ErrorMessage);
            }

            return MSLicenseList;
        }

        /// <summary>
        /// Function to get the probing info
        /// </summary>
        /// <returns>Probing Info</returns>
        public Dictionary<string, Dictionary<string, Dictionary<string, string>>> GetConfigForProbe()
        {

            // Returns the shared nested table, not a copy.
            return MSLicenseListProbe;
        }
    }

    /// <summary>
    /// License information class
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// LicenseInfo is a plain holder; each property is filled from one positional child of a
        /// Release element, and ID serves as the dictionary key.
        /// </summary>
        private string id;

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        private string registryPath;

        public string RegistryPath
        {
            get { return registryPath; }
            set { registryPath = value; }
        }

        private string displayName;

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        private string licenseValue;

        public string LicenseValue
        {
            get { return licenseValue; }
            set { licenseValue = value; }
        }

        private string productIDValueName;

        public string ProductIDValueName
        {
            get { return productIDValueName; }
            set { productIDValueName = value; }
        }
        private string productNameValueName;

        public string ProductNameValueName
        {
            get { return productNameValueName; }
            set { productNameValueName = value; }
        }
    }
}
