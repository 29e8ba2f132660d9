using System;
using System.IO;
using dradaria.agent.framework;
using dradaria.agent.framework.amt;
using dradaria.agent.framework.Communication;
using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.Communication.APC.ServerSide;
using dradaria.agent.framework.util;
using log4net;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// Settings files under the config folder beside the binaries, and logging through log4net.
    /// </summary>
    public class SettingsAndLoggingTests
    {
        private static string ConfigFile(string name)
        {
            return Path.Combine(Utility.GetConfigFolder(), name);
        }

        [Fact]
        public void SettingsSaveUnderTheConfigFolderAndLoadBack()
        {
            DiscoveryConfig discovery = DiscoveryConfig.Instance;
            DateTime syncTime = new DateTime(2021, 3, 4, 5, 6, 7, 890);
            discovery.PingTimeOut = 1234;
            discovery.WUATimeOutInMins = 77L;
            discovery.DumpResultToFile = true;
            discovery.WSUSVersionsSupported = "3.2 <&>";
            discovery.AsigraDLL = null;
            discovery.LastWSUSSyncTime = syncTime;
            discovery.Save();
            StatePriority.Instance.SetValue(5, 40);
            StatePriority.Instance.SetValue(4, 30);
            StatePriority.Instance.Save();
            CredentialsConfig.Instance.AMTUserName = "amt-user";
            CredentialsConfig.Instance.Save();

            discovery.PingTimeOut = 0;
            discovery.WUATimeOutInMins = 0L;
            discovery.DumpResultToFile = false;
            discovery.WSUSVersionsSupported = null;
            discovery.AsigraDLL = "other";
            discovery.LastWSUSSyncTime = DateTime.MinValue;
            StatePriority.Instance.SetValue(5, 1);
            CredentialsConfig.Instance.AMTUserName = null;
            discovery.Load();
            StatePriority.Instance.Load();
            CredentialsConfig.Instance.Load();

            Assert.True(File.Exists(ConfigFile("DiscoveryConfig.xml")));
            Assert.True(File.Exists(ConfigFile("StatePriorityConfig.xml")));
            Assert.Equal(1234, discovery.PingTimeOut);
            Assert.Equal(77L, discovery.WUATimeOutInMins);
            Assert.True(discovery.DumpResultToFile);
            Assert.Equal("3.2 <&>", discovery.WSUSVersionsSupported);
            Assert.Null(discovery.AsigraDLL);
            Assert.Equal(syncTime, discovery.LastWSUSSyncTime);
            Assert.Equal(40, StatePriority.Instance.GetOrder(5));
            Assert.Equal(30, StatePriority.Instance.GetOrder(4));
            Assert.Equal("amt-user", CredentialsConfig.Instance.AMTUserName);
        }

        /// <summary>
        /// The setters of DownloaderConfig and ProbeRepositoryUsage save at once, so the saved file
        /// is put back before loading it.
        /// </summary>
        [Fact]
        public void EnumNullableAndListItemsLoadBack()
        {
            ApplianceConfig.Instance.DeployType = ApplianceConfig.AgentDeployType.RMM;
            ApplianceConfig.Instance.Save();
            ApplianceConfig.Instance.DeployType = ApplianceConfig.AgentDeployType.agent;
            ApplianceConfig.Instance.Load();
            Assert.Equal(ApplianceConfig.AgentDeployType.RMM, ApplianceConfig.Instance.DeployType);
            ApplianceConfig.Instance.DeployType = ApplianceConfig.AgentDeployType.agent;
            ApplianceConfig.Instance.Save();

            DateTime until = new DateTime(2030, 1, 2, 3, 4, 5);
            DownloaderConfig.Instance.SkipProbesUntil = until;
            string saved = File.ReadAllText(ConfigFile("DownloaderConfig.xml"));
            DownloaderConfig.Instance.SkipProbesUntil = null;
            File.WriteAllText(ConfigFile("DownloaderConfig.xml"), saved);
            DownloaderConfig.Instance.Load();
            Assert.Equal(until, DownloaderConfig.Instance.SkipProbesUntil);

            string file = Path.GetTempFileName();
            File.WriteAllText(file, "repository file");
            string usageFile = Path.Combine(Utility.GetRepositoryFolder(), "RepositoryUsage.xml");
            ProbeRepositoryUsage.Instance.UpdateItem(file);
            saved = File.ReadAllText(usageFile);
            ProbeRepositoryUsage.Instance.RemoveItem(file);
            File.WriteAllText(usageFile, saved);
            ProbeRepositoryUsage.Instance.Load();
            Assert.Contains(file, ProbeRepositoryUsage.Instance.GetExceedingItems(0));
            ProbeRepositoryUsage.Instance.RemoveItem(file);
            File.Delete(file);
        }

        [Fact]
        public void EncryptedItemIsStoredProtectedAndReadsBack()
        {
            string key = "key-" + Guid.NewGuid().ToString("N");
            ProbeRepositoryConfig.Instance.AuthenticationKey = key;
            ProbeRepositoryConfig.Instance.Save();
            ProbeRepositoryConfig.Instance.AuthenticationKey = null;
            ProbeRepositoryConfig.Instance.Load();

            Assert.DoesNotContain(key, File.ReadAllText(ConfigFile("ProbeRepositoryConfig.xml")));
            Assert.Equal(key, ProbeRepositoryConfig.Instance.AuthenticationKey);
        }

        private static string ReadLog()
        {
            using (FileStream stream = new FileStream(Path.Combine(Utility.GetLogFolder(), "agent.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void AgentLogWritesThroughLog4netAtOrUnderTheApplianceLogLevel()
        {
            ApplianceConfig.Instance.LogLevel = 3;
            AgentLog log = new AgentLog(LogManager.GetLogger(typeof(SettingsAndLoggingTests)));
            string id = Guid.NewGuid().ToString("N");
            log.Warn("warn-" + id);
            log.Info("info-" + id);
            log.Debug("debug-" + id);

            string text = ReadLog();
            Assert.Contains("warn-" + id, text);
            Assert.DoesNotContain("info-" + id, text);
            Assert.DoesNotContain("debug-" + id, text);
        }

        [Fact]
        public void ErrorFormatFillsEveryPlaceholder()
        {
            ApplianceConfig.Instance.LogLevel = 2;
            AgentLog log = new AgentLog(LogManager.GetLogger(typeof(SettingsAndLoggingTests)));
            string id = Guid.NewGuid().ToString("N");
            log.ErrorFormat("{0}-{1}-{2}-{3}", id, "b", "c", "d");

            Assert.Contains(id + "-b-c-d", ReadLog());
        }

        [Fact]
        public void MessageTextsGiveTheirIds()
        {
            Assert.Equal("101 AG_ERR_VERIT_012", ErrorCode.INVALID_PARAM);
            Assert.Equal("AG_ERR_500SE_001", ErrorCode.RESPONSE_VALIDATE_STRING);
            Assert.Equal("Connect/Authenticate OK", ReturnString.ODBC_ConnectionSuccessful);
            Assert.Equal("AG_ERR_AMT_428", AMTConstants.ConvertStatusToString(AMTConstants.INTEL_PT_STATUS.PT_STATUS_SUCCESS));
            Assert.Equal("AG_ERR_AMT_434PT_STATUS_NOT_FOUND", AMTConstants.ConvertStatusToString(AMTConstants.INTEL_PT_STATUS.PT_STATUS_NOT_FOUND));
        }
    }
}
