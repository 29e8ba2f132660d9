using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using dradaria.agent.framework;
using dradaria.agent.framework.amt;
using dradaria.agent.framework.AssetDiscovery;
using dradaria.agent.framework.Communication;
using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.Communication.APC.ServerSide;
using dradaria.agent.framework.PatchManagement.Installers;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.StateEvaluation;
using dradaria.agent.framework.util;
using log4net;
using Microsoft.Win32;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// Settings files under the config folder beside the binaries, and logging through log4net.
    /// </summary>
    [Collection("StatePriority")]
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

    /// <summary>
    /// A module's response evaluated against its task's thresholds. StatePriority ranks states 5,
    /// 4, 3 in that order (a lower order outranks a higher one).
    /// </summary>
    [Collection("StatePriority")]
    public class TaskAndStateTests
    {
        public enum ServiceScanDetails { Service, Load, Version }

        public TaskAndStateTests()
        {
            StatePriority.Instance.SetValue(5, 1);
            StatePriority.Instance.SetValue(4, 2);
            StatePriority.Instance.SetValue(3, 3);
        }

        private static Threshold Range(decimal low, decimal high, int state)
        {
            return new Threshold { valueLow = low, valueHigh = high, state = state };
        }

        private static Threshold Text(string eval, bool isMatch, string text, int state)
        {
            return new Threshold { valueStringEval = eval, valueLow = isMatch ? 1 : 0, valueString = text, state = state };
        }

        /// <summary>
        /// Load: 0-80 normal (3), 80-90 warning (4), 90-100 failed (5); Service: "Running" is
        /// normal, anything else failed.
        /// </summary>
        private static DTORequest Request(int lastState)
        {
            Dictionary<string, ThresholdParams> thresholds = new Dictionary<string, ThresholdParams>();
            thresholds["Load"] = new ThresholdParams { ScanDetail_Name = "Load", Monitoringtypeon = true, Processforstate = true,
                ThresholdTypeSelection = ThresholdParams.ThresholdType.Decimal,
                ThresholdValues = new List<Threshold> { Range(0, 80, 3), Range(80, 90, 4), Range(90.0001m, 100, 5) } };
            thresholds["Service"] = new ThresholdParams { ScanDetail_Name = "Service", Monitoringtypeon = true, Processforstate = true,
                ThresholdTypeSelection = ThresholdParams.ThresholdType.String,
                ThresholdValues = new List<Threshold> { Text("match", true, "Running", 3), Text("match", false, "Running", 5) } };
            DTORequest request = new DTORequest(42, 7, new Hashtable(), thresholds);
            request.LastState = lastState;
            return request;
        }

        [Fact]
        public void GenerateTDataBuildsTheStatusModulesTData()
        {
            ScanDetailCollection<ServiceScanDetails> scanDetails = new ScanDetailCollection<ServiceScanDetails>(42);
            scanDetails.ScanDetailPrefix = "AV_";
            scanDetails[ServiceScanDetails.Service] = "Running";
            scanDetails[ServiceScanDetails.Load] = 85;
            scanDetails[ServiceScanDetails.Version] = null;

            T_Data data = scanDetails.GenerateTData();

            Assert.Equal(42, data.TaskID);
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", data.LocalScanTime);
            Assert.Equal(new[] { "AV_Service=Running", "AV_Load=85" }, Array.ConvertAll(data.Cooked, c => c.ScanDetail + "=" + c.CookedData));
        }

        /// <summary>
        /// The first item (normal) seeds the task state; the second (warning) outranks it.
        /// </summary>
        [Fact]
        public void ProcessCookedGivesItemAndTaskStatesByThresholdsAndPriority()
        {
            ScanDetailCollection<ServiceScanDetails> scanDetails = new ScanDetailCollection<ServiceScanDetails>(42);
            scanDetails[ServiceScanDetails.Service] = "Running";
            scanDetails[ServiceScanDetails.Load] = " 85 ";
            DTOResponse response = new DTOResponse(new T_Data[] { scanDetails.GenerateTData() });
            DTORequest request = Request(3);

            new ThresholdEngine().ProcessCooked(request, response);

            T_DataWithState result = Assert.Single(response.GetDataWithState());
            Assert.Equal(42, result.TaskID);
            Assert.Equal(new[] { "Service=Running:3", "Load=85:4" }, Array.ConvertAll(result.Cooked, c => c.ScanDetail + "=" + c.CookedData + ":" + c.State));
            Assert.Equal(4, result.TaskState);
            Assert.Equal(4, request.CurrentState);
        }

        /// <summary>
        /// Decimal bounds are inclusive, so a shared bound matches two ranges and keeps the last
        /// state; a value in no range is unknown (8); "does not match" fires on other text.
        /// </summary>
        [Theory]
        [InlineData("Load", "80", 4, 4)]
        [InlineData("Load", "120", 3, 8)]
        [InlineData("Service", "Stopped", 3, 5)]
        public void ThresholdRulesGiveTheItemState(string scanDetail, string cooked, int lastState, int state)
        {
            Assert.Equal(state, new ThresholdEngine().GetStateByThreshold(scanDetail, cooked, Request(lastState)));
        }

        /// <summary>
        /// An error response takes its state from the code in front (204 keeps the last state), a
        /// connection error from ApplianceConfig.ConnectionErrorState ("Failed"), and a code that
        /// does not parse is unknown.
        /// </summary>
        [Theory]
        [InlineData("205 not able to get the Installation status", 5)]
        [InlineData("204 WMI query timed out", 7)]
        [InlineData("AG_ERR_WMI_005 Access denied", 5)]
        [InlineData("[099]|||||IPMI: ERROR: no Unit of Measure", 8)]
        public void ErrorResponsesMapToTaskStates(string error, int state)
        {
            DTORequest request = Request(7);
            DTOResponse response = new DTOResponse("42", Utility.GetCurrentTimeString(), error);

            new ThresholdEngine().ProcessCooked(request, response);

            Assert.Equal(state, Assert.Single(response.GetDataWithState()).TaskState);
            Assert.Equal(state, request.CurrentState);
        }
    }

    /// <summary>
    /// The util library: zip folders, schedules, checksums, reverse reading, tokens, CIM tables,
    /// the registry and launched processes.
    /// </summary>
    public class UtilTests
    {
        private static readonly AgentLog Log = new AgentLog(LogManager.GetLogger(typeof(UtilTests)));

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "util-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void FolderZipsAndExtractsAgainAndEachReactiveZipReportsItsOwnFailures()
        {
            string folder = NewFolder();
            try
            {
                string source = Path.Combine(folder, "source");
                Directory.CreateDirectory(Path.Combine(source, "sub"));
                File.WriteAllText(Path.Combine(source, "a.txt"), "first file");
                File.WriteAllText(Path.Combine(source, "sub", "b.log"), "second file");
                string zip = Path.Combine(folder, "backup.zip");
                string target = Path.Combine(folder, "target");
                FileIOHelper helper = new FileIOHelper();
                int count = 0;

                Assert.True(helper.CompressZipFileOrDirectory(zip, source, ref count, Log));
                Assert.True(helper.UnCompressZip(zip, target, Log));
                Assert.Equal("first file", File.ReadAllText(Path.Combine(target, "a.txt")));
                Assert.Equal("second file", File.ReadAllText(Path.Combine(target, "sub", "b.log")));

                string message;
                Dictionary<string, string> first = helper.CompresstoStreamReactive(source, new List<string> { "a.txt", "gone.log" }, out message, new MemoryStream(), Log);
                Assert.Equal(new[] { Path.Combine(source, "gone.log") }, first.Keys.ToArray());
                MemoryStream stream = new MemoryStream();
                Dictionary<string, string> second = helper.CompresstoStreamReactive(source, new List<string> { "../backup.zip", "a.txt" }, out message, stream, Log);
                Assert.Null(message);
                Assert.StartsWith("403 - ../backup.zip", second.Values.Single());
                Assert.True(stream.Length > 0);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CronGivesTheDaysAndTimeOfAScheduleThatIsOnForItsDuration()
        {
            NotificationTypeCronparser cron = new NotificationTypeCronparser("0 30 22 * * 1,3,x");
            Assert.True(cron.ParseCron());
            Assert.Equal(new[] { 30, 22 }, new[] { cron.GetMinute, cron.GetHour });
            Assert.Equal(new[] { 1, 3 }, cron.GetDays);
            Assert.False(new NotificationTypeCronparser("0 30 22 * *").ParseCron());

            DateTime start = DateTime.Now.AddMinutes(-30);
            string startDay = ((int)start.DayOfWeek).ToString();
            string otherDay = (((int)start.DayOfWeek + 3) % 7).ToString();
            Assert.True(NotificationTypeScheduleHelper.IsScheduleOn(startDay, start.Hour, start.Minute, 1));
            Assert.False(NotificationTypeScheduleHelper.IsScheduleOn(otherDay, start.Hour, start.Minute, 1));
        }

        [Fact]
        public void Sha1DigestMatchesWhateverItsCaseAndDashes()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "abc");
                Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", SHA1Helper.ComputeFileChecksum(file));
                Assert.True(SHA1Helper.VerifySha1(file, "a9993e364706816aba3e25717850c26c9cd0d89d", Log));
                Assert.True(SHA1Helper.VerifySha1(file, "A9-99-3E-36-47-06-81-6A-BA-3E-25-71-78-50-C2-6C-9C-D0-D8-9D", Log));
                Assert.False(SHA1Helper.VerifySha1(file, "a9993e364706816aba3e25717850c26c9cd0d89e", Log));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ReverseReaderGivesTheLastLineFirst()
        {
            ReverseStreamReader reader = new ReverseStreamReader(new MemoryStream(Encoding.ASCII.GetBytes("ab\r\ncd\nef")));
            Assert.Equal("ef", reader.ReadLine());
            Assert.Equal("cd", reader.ReadLine());
            Assert.Equal("ab", reader.ReadLine());
            Assert.Null(reader.ReadLine());
        }

        [Fact]
        public void JwtGivesItsIdAndExpiryFromUnpaddedUrlSafeParts()
        {
            JwtDecoder token = JwtDecoder.ReadToken("eyJhbGciOiJub25lIiwidHlwIjoiSldUIn0.eyJqdGkiOiJpZD4-PyIsImV4cCI6MTcwMDAwMDAwMH0.sig");
            Assert.Equal("id>>?", token.Id);
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), token.ValidTo);
        }

        [Fact]
        public void CimValuesOverwriteAndATableHoldsOneRecordPerKey()
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            CimHelper.AddDataValue(row, "fqdn", "dc1");
            CimHelper.AddDataValue(row, "fqdn", "DC1.corp");
            CimHelper.AddDataValue(row, "serverguid", null);
            Assert.Equal("DC1.corp", row["fqdn"]);
            Assert.Equal("", row["serverguid"]);

            Dictionary<string, string> repeat = new Dictionary<string, string> { { "fqdn", "dc1.CORP" }, { "serverguid", "" }, { "isprimary", "True" } };
            List<T_CimData> tables = new List<T_CimData>();
            CimHelper.AddCimDataTable(tables, "domaincontroller", new[] { "fqdn", "isprimary", "serverguid" },
                new[] { new CimKey("fqdn", false), new CimKey("serverguid") }, new[] { row, repeat }, false);
            CimHelper.AddCimDataTable(tables, "codedropresults", new[] { "name" }, new CimKey[0], new Dictionary<string, string>[0], false);

            Assert.Equal("domaincontroller", tables.Single().CimTableName);
            Assert.Equal(new[] { "DC1.corp", "", "" }, tables.Single().CimRecords.Single().CimValueFields);
        }

        [Fact]
        public void RegistryReadsTheSixtyFourBitViewAndGivesNoSubkeysForAMissingKey()
        {
            string path = @"Software\AgentTests\RegistryUtil";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path + @"\Uninstall\{A}"))
                {
                    key.SetValue("DisplayName", "Other Product");
                }
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path + @"\Uninstall\{B}"))
                {
                    key.SetValue("DisplayName", "Security Manager AV Defender");
                    key.SetValue("DisplayVersion", "5.2.1");
                    key.SetValue("CurrentState", 112, RegistryValueKind.DWord);
                }
                RegistryUtil.Hive hive = RegistryUtil.Hive.HKEY_CURRENT_USER;

                Assert.Equal("5.2.1", RegistryUtil.GetDataBy_KeyValueNameAndValueData64(hive, path + @"\Uninstall", "DisplayName", "Security Manager AV Defender", "DisplayVersion"));
                Assert.Null(RegistryUtil.GetDataBy_KeyValueNameAndValueData64(hive, path + @"\Uninstall", "DisplayName", "Absent", "DisplayVersion"));
                Assert.Equal(112L, RegistryUtil.ReadRegKey64Numeric(hive, path + @"\Uninstall\{B}", "CurrentState"));
                Assert.Null(RegistryUtil.ReadRegKey64Numeric(hive, path + @"\Uninstall\{B}", "DisplayName"));
                Assert.True(RegistryUtil.RegistryKeyExists(hive, path + @"\Uninstall"));
                Assert.Empty(RegistryUtil.GetSubKeyNames(hive, path + @"\Missing"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
            }
        }

        [Fact]
        public void LaunchedCommandGivesItsExitCodeAndOutputsOrIsKilledAtTheTimeout()
        {
            ProcessLauncher launcher = new ProcessLauncher();

            ProcessLauncher.ProcessExecutionResult result = launcher.LaunchProcess(null, "echo out; echo err >&2; exit 3", 30, Log);
            Assert.Equal(3, result.ExitCode);
            Assert.Equal("out", result.ProcessOutput.Trim());
            Assert.Equal("err", result.ProcessErrorOutput.Trim());

            DateTime started = DateTime.Now;
            Assert.Equal(-1, launcher.LaunchProcess(null, "sleep 20", 1, Log).ExitCode);
            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(10));

            Assert.Null(launcher.LaunchProcess(Path.Combine(Path.GetTempPath(), "no-such-program"), "", 5, Log));
        }
    }

    /// <summary>
    /// Patch installers and service control. A patch's exe and dism.exe (under %windir%\Sysnative) are the
    /// stand-in program stubs/RecordingProgram, which records its command line and ends with the code written
    /// beside it; Mono starts a managed exe through itself. They set the process's environment
    /// (windir, SERVICES_FILE) and start programs, so they run alone.
    /// </summary>
    [CollectionDefinition("ProcessEnvironment", DisableParallelization = true)]
    public class ProcessEnvironmentCollection
    {
    }

    [Collection("ProcessEnvironment")]
    public class PatchInstallerTests
    {
        private static readonly IAgentLog Log = new AgentLog(LogManager.GetLogger(typeof(PatchInstallerTests)));

        private static Metric Patch(string file)
        {
            return new Metric(Path.GetFileNameWithoutExtension(file)) { Error = string.Empty, IndexedFileInfo = { new IndexedFileInfo(1) { ArchivePath = file } } };
        }

        private static void Program(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(Path.Combine(Utility.GetBinFolder(), "RecordingProgram.exe"), path);
        }

        [Fact]
        public void InstallsAnExePatchAndADismPackageThroughTheirProgramsAndMapsTheExitCodes()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("windir", Path.Combine(folder, "Windows"));
            var dism = Path.Combine(folder, "Windows", "Sysnative", "dism.exe");
            Program(dism);
            var exe = Path.Combine(folder, "KB5001234.exe");
            Program(exe);
            File.WriteAllText(exe + ".exitcode", "13");
            var cab = Path.Combine(folder, "KB5005678.cab");
            File.WriteAllText(cab, "cab");
            Metric exePatch = Patch(exe), cabPatch = Patch(cab);
            bool exeReboot, cabReboot;

            InstallerResolver.Resolve(exePatch, Log).Install(exePatch, out exeReboot);
            InstallerResolver.Resolve(cabPatch, Log).Install(cabPatch, out cabReboot);

            string exeRun = File.ReadAllText(exe + ".log"), dismRun = File.ReadAllText(dism + ".log");
            Directory.Delete(folder, true);
            Assert.Equal(exe + " /q /norestart", exeRun.Trim());
            Assert.Equal(dism + " /Online /Add-Package /PackagePath:" + cab + " /quiet /norestart", dismRun.Trim());
            Assert.Equal(new object[] { Metric.State.OnSchedule, true, "Recache files required", false },
                new object[] { exePatch.CurrentState, exePatch.RecacheFiles, exePatch.Error, exeReboot });
            Assert.Equal(new object[] { Metric.State.Complete, false, "", false },
                new object[] { cabPatch.CurrentState, cabPatch.RecacheFiles, cabPatch.Error, cabReboot });
        }

        /// <summary>
        /// Codes above 255 cannot come back from a process on Linux, which keeps the low 8 bits, so
        /// the map is run on its own.
        /// </summary>
        [Theory]
        [InlineData("KB1.exe", 3010, true, false, "")]
        [InlineData("KB1.exe", 1619, false, true, "Recache files required")]
        [InlineData("KB1.exe", 1603, false, false, "Installation finished with unsupported exit code [1603].")]
        [InlineData("KB1.cab", 0x240005, true, false, "")]
        [InlineData("KB1.cab", 0x240006, false, false, "")]
        [InlineData("KB1.cab", unchecked((int)0x80240031), false, true, "Recache files required")]
        [InlineData("KB1.cab", 1641, false, false, "Installation finished with unsupported exit code [1641].")]
        public void MapsTheInstallerExitCodeToTheMetric(string file, int exitCode, bool reboot, bool recache, string error)
        {
            Metric patch = Patch(file);
            var arguments = new object[] { patch, exitCode, null };

            typeof(InstallerBase).GetMethod("ProcessInstallationResult", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(InstallerResolver.Resolve(patch, Log), arguments);

            Assert.Equal(new object[] { reboot, recache, error }, new object[] { arguments[2], patch.RecacheFiles, patch.Error });
        }

        private static string Services(string status, string startType)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<Services><Service Name='wuauserv' Status='" + status + "' StartType='" + startType + "' /></Services>");
            Environment.SetEnvironmentVariable(ServiceController.ServicesFileVariable, file);
            return file;
        }

        [Fact]
        public void StartServiceForceSettingStartsADisabledServiceAsManual()
        {
            var file = Services("Stopped", "Disabled");

            ServiceUtil.StartServiceForceSetting("wuauserv", true, TimeSpan.FromSeconds(5));

            Assert.Equal(ServiceStartMode.Manual, new ServiceController("wuauserv").StartType);
            Assert.True(ServiceUtil.IsRunning("wuauserv"));
            File.Delete(file);
        }

        [Fact]
        public void StopServiceLeavesAStoppedServiceStopped()
        {
            var file = Services("Stopped", "Automatic");

            ServiceUtil.StopService("wuauserv", true, TimeSpan.FromSeconds(5));

            Assert.False(ServiceUtil.IsRunning("wuauserv"));
            File.Delete(file);
        }
    }
}
