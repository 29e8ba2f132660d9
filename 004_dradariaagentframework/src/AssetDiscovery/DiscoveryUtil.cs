using System;
using System.Collections;
using System.Collections.Generic;


namespace dradaria.agent.framework.AssetDiscovery
{
    public class DiscoveryUtil
    {
        public static bool DetermineIfWeShouldRunServerFeatureQuery(ArrayList results, AgentLog logger)
        {
            try
            {
                //This method will cast doubt on whether the WMI query for Server Features will succeed or throw an unrecoverable exception. 
                //This method will not say that the query is definitely safe, only that we think the operating system supports server features.

                //the theory is that prior to Longharn this WMI class will not be available and throw an unrecoverable exception.

                //at which point we will have tainted the WMI provider.  

                //The specific exception is "System.Management.ManagementException: Not found ";  
                //that we see when there are any problems, whatever the cause.  We cannot discern the specifics.  
                //Just that it failed.   

                //We will use the following proxies to validate the theory, so if these fail to exist we skip the Server Feature WMI Query
                //Version : WMI Win32_OperatingSystem.Version - This is where we get all the OS build info such as 2.5.1.  
                //OperatingSystemSKU :  The specific skus for Windows Server edition per MS are:  
                //http://msdn.microsoft.com/en-us/library/ms724358.aspx#_win2003_openOMP_gt__64_OperatingSystemSKU_end_lt_h_and_36_         

                string versionKey = "Version";
                string skuKey = "OperatingSystemSKU";

                // Both flags must be set by some row in results; they do not have to come from the
                // same row.
                bool bMayHaveServerFeatures = false;
                bool bMayBeNewEnuoughServerSKU = false;

                foreach (Dictionary<String, String> d in results)
                {
                    if (d.ContainsKey(versionKey))
                    {
                        string versionStr = d[versionKey];
                        if (!String.IsNullOrEmpty(versionStr))
                        {
                            // A version string that System.Version cannot parse throws into the
                            // catch below, which returns true, so malformed data leads to running
                            // the query.
                            System.Version version = new System.Version(versionStr);
                            if (version.Major >= 6)  //major version 6 for Vista and Longhorne GENERALLY.  This signifies "Large Scale progress" for server features as well as server "sku" standards.
                            {                      
                                bMayHaveServerFeatures = true;
                            }
                        }
                    }                  

                    if (d.ContainsKey(skuKey))
                    {
                        string skuStr = d[skuKey];
                        if (!String.IsNullOrEmpty(skuStr))
                        {
                            // A SKU that is not an integer also throws and returns true. Example:
                            // "7" passes the > 5 test, "4" does not.
                            int intSKU = Convert.ToInt32(skuStr);
                            if (intSKU > 5)  //any sku above  5 is newer than Windows Server 2003.  The SKU is meant to define the "standard" cluster/enterprise/datacenter/blade line features we currently consider remote admin server featureset
                            {
                                bMayBeNewEnuoughServerSKU = true;
                            }
                        }
                    }      
                }

                if (bMayHaveServerFeatures)
                {
                    if (bMayBeNewEnuoughServerSKU)
                    {
                        return true; //PROCEED  
                    }
                }           

                // A missing or empty Version or SKU leaves its flag false, so the query is
                // skipped.
                return false; //if either fails we think the system as some known problems with these merics ... proceed cautiously.            
            }
            catch (Exception e)
            {
                //In this case, we don't think this WMI query is safe, but we don't really care for the server side workstations, since we just need to know if its a workstation
                if (logger.IsErrorEnabled)
                {
                    // logger must not be null here; a null logger throws from inside the catch and
                    // the exception escapes this method.
                    logger.ErrorFormat("DetermineIfWeShouldRunServerQueries *** ERROR *** : {0}", e.Message);
                }                           
            }
            return true;    ////by default, we run it.
        }



        /// <summary>
        /// annoyingly, sometimes you can't count on anything to behave. sometimes the displayname is corrupted. so we clean up a few bogus things here
        /// 
        /// 1. some displaynames have uncopyable chars, \u2028 and \u2029, that break our appliance UI
        /// 2. Comma breaks our appliance UI as we parse on commas apparently (a lot), so commas are replaced with ' '.
        /// 3. Some things have insanely long displaynames that get past the microsoft checks. The DB (and good business practices) require us to 
        ///     chop off the name at 255 characters
        /// </summary>
        /// <param name="unclean"></param>
        /// <returns></returns>
        /// 
        public static string CleanupApplicationDisplayName(string unclean, AgentLog logger)
        {  
            string lineSeparator = Convert.ToChar(0x2028).ToString();
            string paragraphSeparator = Convert.ToChar(0x2029).ToString();

            // Commas are replaced before trimming, so a trailing comma turns into a trailing space
            // and is removed. A null unclean throws NullReferenceException.
            string cleaned = unclean.Replace(',', ' ').Replace(lineSeparator, System.String.Empty).Replace(paragraphSeparator, System.String.Empty).Trim();
            if (cleaned.Length > 255)
            {
                //systemwide corrupt data issue in Registry.
                if (logger.IsErrorEnabled)
                {                   
                    logger.Error("CleanupApplicationDisplayName: Displayname is greater than 255 characters. This is very likely a corrupted registry entry.");
                }

                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("CleanupApplicationDisplayName: Displayname was: {0}", cleaned);
                }

                // Truncation is in UTF-16 code units, so a surrogate pair at position 254 can be
                // split.
                cleaned = cleaned.Substring(0, 255);
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("CleanupApplicationDisplayName: Displayname truncated to: {0}", cleaned);
                }

            }


            return cleaned;
        }

    }
}
