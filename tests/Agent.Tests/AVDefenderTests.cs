using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using dradaria.agent.AVDefenderModule;
using dradaria.agent.framework;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.StateEvaluation;
using dradaria.agent.framework.util;
using Microsoft.Win32;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// The machine AVDefenderStatusService (002) looks at: the AV engine's state (AV_ENGINE, see
    /// stubs/AVDefenderEngine), the epag service (SERVICES_FILE), the service's registry key that
    /// leads to update_statistics.xml, and the product's Uninstall entry, in a folder of its own.
    /// All are put back on Dispose.
    /// </summary>
    internal sealed class AVMachine : IDisposable
    {
        private const string EpagKey = @"SYSTEM\ControlSet001\services\epag";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AVDefenderTests";
        private static readonly string[] Variables = { "AV_ENGINE", "SERVICES_FILE" };
        private readonly Dictionary<string, string> saved = Variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        public static readonly long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public AVMachine(string epag, string productName, string installDate)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "engine"));
            File.WriteAllText(Path.Combine(Folder, "services.xml"), "<Services><Service Name='epag' Status='" + epag + "' StartType='Automatic' /></Services>");
            Environment.SetEnvironmentVariable("AV_ENGINE", Path.Combine(Folder, "engine"));
            Environment.SetEnvironmentVariable("SERVICES_FILE", Path.Combine(Folder, "services.xml"));
            Engine("LastUpdateEvent.json", "{\"ErrorCode\": 0, \"ErrorText\": \"\"}");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(EpagKey))
                key.SetValue("ImagePath", "\"" + Path.Combine(Folder, "epag.exe") + "\"");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", productName);
                key.SetValue("InstallDate", installDate);
            }
        }

        /// <summary>
        /// A file of the engine's state.
        /// </summary>
        public void Engine(string name, string content)
        {
            File.WriteAllText(Path.Combine(Folder, "engine", name), content);
        }

        public static string ProductStatus(double signatureAge)
        {
            return "{\"Modules\": {\"Aph\": {\"Enabled\": 0, \"Installed\": 1}, \"Av\": {\"Enabled\": 1, \"Installed\": 1}, \"Fw\": {\"Enabled\": 1, \"Installed\": 1},"
                + " \"Uc\": {\"Enabled\": 0, \"Installed\": 0}, \"License\": {\"Enabled\": 1}, \"Update\": {\"Lastupdate\": " + (Now - 86400) + ", \"Enabled\": 1, \"Updatesigam\": \"7.9\"}},"
                + " \"RebootRequired\": 0, \"Aspy\": {\"Enabled\": 1, \"Installed\": 1}, \"SignatureAge\": " + signatureAge + ", \"Version\": \"8.0.1\"}";
        }

        /// <summary>
        /// Local time of a Unix time, as the module reports scan and update times.
        /// </summary>
        public static string Local(long unixSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Within ten minutes of boot the module answers an empty T_Data, and no test passes that
        /// rule: true when it answered so while the window was open at the task's start.
        /// </summary>
        public static bool AnsweredWithinTenMinutesOfBoot(T_Data data, DateTime started)
        {
            if (data.Cooked != null || data.ErrorMessage != null)
                return false;
            Assert.True(started < SystemTicks.GetSystemStartupTime().AddMinutes(10), "an empty answer more than ten minutes after boot");
            return true;
        }

        public static T_Data Execute(int taskId)
        {
            return new AVDefenderStatusService().Execute(new DTORequest(taskId, 200, new Hashtable(), new Dictionary<string, ThresholdParams>())).GetData()[0];
        }

        public void Dispose()
        {
            foreach (var variable in saved)
                Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            Registry.LocalMachine.DeleteSubKeyTree(EpagKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// AVDefenderStatusService loaded and run as the agent host runs a task (examples/AgentHost):
    /// its module from the server's module list, its result through ThresholdEngine and DataSender
    /// to the management server stand-in.
    /// </summary>
    [Collection("ServerLink")]
    public class AVDefenderHostTests
    {
        private readonly ManagementServerFixture server;

        public AVDefenderHostTests(ManagementServerFixture server)
        {
            this.server = server;
        }

        private static ThresholdParams Range(string scanDetail, params Threshold[] thresholds)
        {
            return new ThresholdParams { ScanDetail_Name = scanDetail, Monitoringtypeon = true, Processforstate = true,
                ThresholdTypeSelection = ThresholdParams.ThresholdType.Decimal, ThresholdValues = thresholds.ToList() };
        }

        [Fact]
        public void ReportsTheEnginesStatusUpdateAndLastScanToTheServerWithTheirStates()
        {
            File.WriteAllText(Path.Combine(server.Folder, "ModuleListAll.xml"), "<ArrayOfT_MMS_Module><T_MMS_Module><ServiceID>200</ServiceID>"
                + "<Filename>AVDefenderModule.dll</Filename><Classname>dradaria.agent.AVDefenderModule.AVDefenderStatusService</Classname></T_MMS_Module></ArrayOfT_MMS_Module>");
            int taskId = new Random().Next(100000, 1000000);
            long scanStart = AVMachine.Now - 3 * 86400;
            T_Data data;
            DateTime started = DateTime.Now;
            using (var machine = new AVMachine("Running", "Security Manager AV Defender", "2020-01-01"))
            {
                machine.Engine("ProductStatus.json", AVMachine.ProductStatus(9));
                machine.Engine("ScanSession", "<ScanSession><ScanSummary startTime='" + scanStart + "' duration='90000'>"
                    + "<Files scanned='1200' infected='3' deleted='2' disinfected='1' suspicious='1' /><Archives scanned='40' infected='1' deleted='1' /></ScanSummary></ScanSession>");
                File.WriteAllText(Path.Combine(machine.Folder, "update_statistics.xml"), "<UpdateStatistics><Antivirus><Update succtime='" + (AVMachine.Now - 2 * 86400) + "' /></Antivirus></UpdateStatistics>");

                Assert.True(ServiceToDllMap.Instance.UpdateModuleMap(ServerProxy.Instance.ListModules()));
                Assembly module = Assembly.LoadFrom(Path.Combine(Utility.GetBinFolder(), ServiceToDllMap.Instance.getFileName(200)));
                var thresholds = new Dictionary<string, ThresholdParams>
                {
                    { "BT_PROTECTION_STATUS", Range("BT_PROTECTION_STATUS", new Threshold { valueLow = 0, valueHigh = 0, state = 3 }, new Threshold { valueLow = 1, valueHigh = 2, state = 5 }) },
                    { "BT_DAYS_FROM_LAST_SCAN", Range("BT_DAYS_FROM_LAST_SCAN", new Threshold { valueLow = 0, valueHigh = 2, state = 3 }, new Threshold { valueLow = 3, valueHigh = 1000, state = 5 }) },
                };
                DTORequest request = new DTORequest(taskId, 200, new Hashtable(), thresholds);
                DTOResponse response = ((NBaseModule)Activator.CreateInstance(module.GetType(ServiceToDllMap.Instance.getClassName(200), true))).Execute(request);
                data = response.GetData()[0];
                new ThresholdEngine().ProcessCooked(request, response);
                DataSender.getInstance().EnqueueForSubmit(response, taskId);
            }

            string received = PatchMonitorHostTests.Received(Path.Combine(server.Folder, "received"), taskId);
            Assert.NotNull(received);
            if (AVMachine.AnsweredWithinTenMinutesOfBoot(data, started))
                return;
            Dictionary<string, XElement> cooked = XDocument.Load(received).Descendants().Where(e => e.Name.LocalName == "ScanDetail").ToDictionary(e => e.Value, e => e.Parent);
            Func<string, string> value = name => cooked[name].Elements().Single(e => e.Name.LocalName == "CookedData").Value;
            Func<string, string> state = name => cooked[name].Elements().Single(e => e.Name.LocalName == "State").Value;
            Assert.Equal(new[] { "0", "Installed", "0", "Normal", "No errors detected" },
                new[] { "BT_INSTALL_STATE", "BT_INSTALL_STATUS", "BT_PROTECTION_STATUS", "BT_PROTECTION_STATUS_MSG", "BT_DETECTED_ERROR_MSG" }.Select(value));
            Assert.Equal("Delete Reboot: 0<br>Deleted: 3<br>Disinfected: 1<br>Hidden: 0<br>Infected: 4<br>Moved: 0<br>Moved Reboot: 0<br>Renamed: 0<br>Scanned: 1240<br>"
                + "Suspicious: 1<br>For Specific details on items detected consult the reports tab of the AV Defender Events service", value("BT_LAST_SEC_SCAN_STATUS"));
            Assert.Equal(AVMachine.Local(scanStart + 90), value("BT_LAST_SEC_SCAN_DATE_TIME"));
            Assert.Equal(new[] { "3", "3", "5" }, new[] { value("BT_DAYS_FROM_LAST_SCAN"), state("BT_PROTECTION_STATUS"), state("BT_DAYS_FROM_LAST_SCAN") });
            Assert.Equal(new[] { "ASPY, Anti-Virus, Firewall", "Privacy Control, ASPY, Anti-Virus, Firewall", "1", "1", "1", "0" },
                new[] { "ENABLED_COMPONENTS", "INSTALLED_COMPONENTS", "PRODUCT_STATUS_PRIVACY_CONTROL", "PRODUCT_STATUS_ANTI_VISURS_ANTIMALWARE", "PRODUCT_STATUS_FIREWALL",
                    "PRODUCT_STATUS_USER_CONTROL" }.Select(value));
            Assert.Equal(new[] { "1", "Yes", "Yes", AVMachine.Local(AVMachine.Now - 86400), "7.9", "0", "Yes" },
                new[] { "PRODUCT_STATUS_LICENSE_ENABLED", "BT_SCANNING_ENABLED", "PRODUCT_STATUS_UPDATE_ENABLED", "PRODUCT_STATUS_UPDATE_LASTUPDATE",
                    "PRODUCT_STATUS_UPDATE_UPDATESIGAM", "BT_UPDATE_ERROR_CODE", "BT_DEFINITIONS_UP_TO_DATE" }.Select(value));
            // The older product's signature age is that of update_statistics.xml beside epag's program,
            // not the product status's.
            Assert.Equal("2", value("SIGNATURE_AGE"));
            Assert.False(cooked.ContainsKey("BT_AGENT_VERSION"));
        }
    }

    /// <summary>
    /// AVDefenderStatusService's answers on the newer product, with the engine service stopped and
    /// after a failed update. They set the process's environment, so they run alone.
    /// </summary>
    [Collection("ProcessEnvironment")]
    public class AVDefenderStatusServiceTests
    {
        private static Dictionary<string, string> Cooked(T_Data data)
        {
            return data.Cooked.ToDictionary(c => c.ScanDetail, c => c.CookedData);
        }

        [Fact]
        public void NewerProductCountsItsScanLogAndTakesTheSignatureAgeFromTheProductStatus()
        {
            long scanStart = AVMachine.Now - 86400;
            DateTime started = DateTime.Now;
            T_Data data;
            using (var machine = new AVMachine("Running", "Endpoint Security by Branovik", "20200101"))
            {
                string log = Path.Combine(machine.Folder, "scan.log");
                File.WriteAllLines(log, new[]
                {
                    "{\"Time\": " + scanStart + ", \"Path\": \"C:\\\\a.exe\", \"Status\": \"clean\", \"Action\": \"none\"}",
                    "{\"Time\": " + (scanStart + 30) + ", \"Path\": \"C:\\\\b.exe\", \"Status\": \"infected\", \"Action\": \"deleted\"}",
                    "",
                    "{\"time\": " + (scanStart + 60) + ", \"path\": \"C:\\\\c.dll\", \"status\": \"Infected\", \"action\": \"Disinfected\"}",
                    "{\"Time\": " + (scanStart + 120) + ", \"Path\": \"C:\\\\d.js\", \"Status\": \"suspicious\", \"Action\": \"none\"}",
                });
                machine.Engine("ProductStatus.json", AVMachine.ProductStatus(4.4));
                machine.Engine("ScanSession", "{\"Logfilepath\": \"" + log + "\", \"Starttime\": \"" + scanStart + "\"}");

                data = AVMachine.Execute(4711);
            }

            if (AVMachine.AnsweredWithinTenMinutesOfBoot(data, started))
                return;
            Dictionary<string, string> cooked = Cooked(data);
            Assert.Equal("Delete Reboot: -<br>Deleted: 1<br>Disinfected: 1<br>Hidden: -<br>Infected: 2<br>Moved: -<br>Moved Reboot: -<br>Renamed: -<br>Scanned: 4<br>"
                + "Suspicious: 1<br>For Specific details on items detected consult the reports tab of the AV Defender Events service", cooked["BT_LAST_SEC_SCAN_STATUS"]);
            Assert.Equal(new[] { AVMachine.Local(scanStart + 120), "1", "4", "8.0.1" },
                new[] { "BT_LAST_SEC_SCAN_DATE_TIME", "BT_DAYS_FROM_LAST_SCAN", "SIGNATURE_AGE", "BT_AGENT_VERSION" }.Select(k => cooked[k]));
        }

        /// <summary>
        /// Without the scan log the counts are left out, the scan date is now and the days since
        /// the last scan are those since install, from the newer product's yyyyMMdd InstallDate.
        /// </summary>
        [Fact]
        public void NewerProductWithoutItsScanLogReportsTheDaysSinceInstall()
        {
            DateTime started = DateTime.Now;
            T_Data data;
            using (var machine = new AVMachine("Running", "Endpoint Security by Branovik", DateTime.Now.AddDays(-5).ToString("yyyyMMdd")))
            {
                machine.Engine("ProductStatus.json", AVMachine.ProductStatus(4.4));
                machine.Engine("ScanSession", "{\"Logfilepath\": \"" + Path.Combine(machine.Folder, "missing.log") + "\", \"Starttime\": 1700000000}");

                data = AVMachine.Execute(4712);
            }

            if (AVMachine.AnsweredWithinTenMinutesOfBoot(data, started))
                return;
            Dictionary<string, string> cooked = Cooked(data);
            Assert.False(cooked.ContainsKey("BT_LAST_SEC_SCAN_STATUS"));
            Assert.Contains(cooked["BT_DAYS_FROM_LAST_SCAN"], new[] { "5", "6" });
            Assert.InRange(DateTime.Parse(cooked["BT_LAST_SEC_SCAN_DATE_TIME"]), started.AddSeconds(-1), DateTime.Now);
        }

        [Fact]
        public void AnswersError205WhenTheEngineServiceIsStopped()
        {
            DateTime started = DateTime.Now;
            T_Data data;
            using (new AVMachine("Stopped", "Security Manager AV Defender", "2020-01-01"))
                data = AVMachine.Execute(4713);

            if (AVMachine.AnsweredWithinTenMinutesOfBoot(data, started))
                return;
            Assert.Equal("205 not able to get the Installation status for AV Defender", data.ErrorMessage);
            Assert.Null(data.Cooked);
        }

        [Fact]
        public void AFailedUpdateThatNeedsARebootRaisesTheProtectionAlert()
        {
            DateTime started = DateTime.Now;
            T_Data data;
            using (var machine = new AVMachine("Running", "Security Manager AV Defender", "2020-01-01"))
            {
                machine.Engine("ProductStatus.json", AVMachine.ProductStatus(1));
                machine.Engine("LastUpdateEvent.json", "{\"ErrorCode\": 1012, \"ErrorText\": \"Reboot is needed in order to complete the updating\"}");
                data = AVMachine.Execute(4714);
            }

            if (AVMachine.AnsweredWithinTenMinutesOfBoot(data, started))
                return;
            Dictionary<string, string> cooked = Cooked(data);
            Assert.Equal(new[] { "1012", "No", "1", "Warning - Reboot is required." },
                new[] { "BT_UPDATE_ERROR_CODE", "BT_DEFINITIONS_UP_TO_DATE", "BT_PROTECTION_STATUS", "BT_PROTECTION_STATUS_MSG" }.Select(k => cooked[k]));
        }
    }
}
