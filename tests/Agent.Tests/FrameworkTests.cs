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
            reader = new ReverseStreamReader(new MemoryStream(Encoding.ASCII.GetBytes("a\nbc")));
            Assert.Equal(new[] { "bc", "a", null }, new[] { reader.ReadLine(), reader.ReadLine(), reader.ReadLine() });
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

        internal static void Program(string path)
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
            var upperExe = Path.Combine(folder, "KB5009999.EXE");
            Program(upperExe);
            Metric exePatch = Patch(exe), cabPatch = Patch(cab), upperExePatch = Patch(upperExe);
            bool exeReboot, cabReboot, upperExeReboot;

            InstallerResolver.Resolve(exePatch, Log).Install(exePatch, out exeReboot);
            InstallerResolver.Resolve(cabPatch, Log).Install(cabPatch, out cabReboot);
            InstallerResolver.Resolve(upperExePatch, Log).Install(upperExePatch, out upperExeReboot);

            string exeRun = File.ReadAllText(exe + ".log"), dismRun = File.ReadAllText(dism + ".log"), upperExeRun = File.ReadAllText(upperExe + ".log");
            Directory.Delete(folder, true);
            Assert.Equal(exe + " /q /norestart", exeRun.Trim());
            Assert.Equal(upperExe + " /q /norestart", upperExeRun.Trim());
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

namespace Agent.Tests
{
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using System.Threading;
    using dradaria.agent.framework.cache;
    using dradaria.agent.framework.rpc;

    /// <summary>
    /// The management server stand-in (stubs/ManagementServer, built beside the tests) under mono
    /// on a free loopback port, with a folder of its own. The agent is pointed at it through its
    /// settings and started as the host would start it.
    /// </summary>
    public class ManagementServerFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ManagementServer-" + Guid.NewGuid().ToString("N"));
        private readonly int port;
        private Process server;

        public ManagementServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            ServerConfig.Instance.Protocol = "http";
            ServerConfig.Instance.ServerIP = "127.0.0.1";
            ServerConfig.Instance.Port = port;
            // A new server knows none of the sessions an earlier one gave.
            ServerConfig.Instance.AgentSessionId = -1;
            ServerConfig.Instance.AssetDiscoSessionId = -1;
            ServerConfig.Instance.InterDiscoSessionId = -1;
            ServerConfig.Instance.Save();
            ApplianceConfig.Instance.ApplianceID = 101;
            // Short waits after a busy server and before a batch of results is sent.
            ApplianceConfig.Instance.ServerBusyWaitTime = 1000;
            ApplianceConfig.Instance.DataSubmitWaitTime = 100;
            ApplianceConfig.Instance.Save();
            DiscoveryConfig.Instance.AssetDiscoApplianceID = 102;
            DiscoveryConfig.Instance.InterfaceDiscoApplianceID = 103;
            DiscoveryConfig.Instance.Save();
            // Each result queued while the server is unreachable goes to a cache file at once.
            DataPersistenceConfig.Instance.MaxQueueSize = 1;
            DataPersistenceConfig.Instance.DataBlockSize = 1;
            DataPersistenceConfig.Instance.Save();

            Start();
            CriticalThreads.Instance.Start();
            StatusMachine.Instance.Start();
        }

        public void Start()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManagementServer.exe"), port, Folder));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            ManualResetEvent listening = new ManualResetEvent(false);
            server = Process.Start(info);
            server.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("ManagementServer on")) listening.Set(); };
            server.BeginOutputReadLine();
            Assert.True(listening.WaitOne(30000), "the management server stand-in did not start");
        }

        public void Stop()
        {
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            if (!server.HasExited)
                Stop();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("ServerLink", DisableParallelization = true)]
    public class ServerLinkCollection : ICollectionFixture<ManagementServerFixture>
    {
    }

    /// <summary>
    /// The agent's link to the management server: sessions and status, result submits, the offline
    /// cache, bearer tokens and downloads, against the stand-in. The agent's classes are
    /// singletons, so each test waits for the link to be Normal and leaves the server running.
    /// </summary>
    [Collection("ServerLink")]
    public class ServerLinkTests
    {
        private static readonly Random random = new Random();
        private readonly ManagementServerFixture server;

        public ServerLinkTests(ManagementServerFixture server)
        {
            this.server = server;
            Assert.True(WaitFor(() => StatusMachine.Instance.Status == AgentStatus.Normal, 30), "agent status " + StatusMachine.Instance.Status);
        }

        internal static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// The first file of the folder matching pattern whose element holds id.
        /// </summary>
        private static string FileWith(string folder, string pattern, string element, int id)
        {
            foreach (string file in Directory.GetFiles(folder, pattern))
            {
                if (Regex.IsMatch(File.ReadAllText(file), "<" + element + "[^>]*>" + id + "</" + element + ">"))
                    return file;
            }
            return null;
        }

        private string Received(string operation, string element, int id)
        {
            return FileWith(Path.Combine(server.Folder, "received"), operation + "_*.xml", element, id);
        }

        private static string Cached(string pattern, string element, int id)
        {
            return FileWith(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataPersistenceConfig.Instance.CacheLocation), pattern, element, id);
        }

        /// <summary>
        /// A scan result for a new task, evaluated against "Load above 80 is failed (5)".
        /// </summary>
        private static DTOResponse ScanResult(out int taskId)
        {
            taskId = random.Next(100000, 1000000);
            Dictionary<string, ThresholdParams> thresholds = new Dictionary<string, ThresholdParams>();
            thresholds["Load"] = new ThresholdParams { ScanDetail_Name = "Load", Monitoringtypeon = true, Processforstate = true,
                ThresholdTypeSelection = ThresholdParams.ThresholdType.Decimal,
                ThresholdValues = new List<Threshold> { new Threshold { valueLow = 0, valueHigh = 80, state = 3 }, new Threshold { valueLow = 80.0001m, valueHigh = 100, state = 5 } } };
            T_Data data = new T_Data { TaskID = taskId, LocalScanTime = Utility.GetCurrentTimeString(), Cooked = new[] { new T_Cooked { ScanDetail = "Load", CookedData = "85" } } };
            DTOResponse response = new DTOResponse(new[] { data });
            new ThresholdEngine().ProcessCooked(new DTORequest(taskId, 7, new Hashtable(), thresholds), response);
            return response;
        }

        [Fact]
        public void StatusMachineHoldsTheServersSessionIdsAndFollowsItThroughAnOutage()
        {
            string stopScript = Path.Combine(Utility.GetBinFolder(), "stopagent.bat");
            File.Delete(stopScript);
            int scan = StatusMachine.Instance.GetSessionId(ServerProxyType.ScanTask);
            int asset = StatusMachine.Instance.GetSessionId(ServerProxyType.AssestDisco);
            Assert.Equal(scan, ServerConfig.Instance.AgentSessionId);
            Assert.Equal(asset, ServerConfig.Instance.AssetDiscoSessionId);
            Assert.True(ServerProxy.Instance.IsSessionIDValid(scan) && ServerProxy.Instance.IsSessionIDValid(asset));

            server.Stop();
            try
            {
                Assert.Equal(AgentStatus.NetworkError, ServerProxy.Instance.Ping(ServerProxyType.ScanTask));
                Thread.Sleep(1500);
                Assert.Equal(AgentStatus.NetworkError, StatusMachine.Instance.Status);
            }
            finally
            {
                server.Start();
            }
            Assert.True(WaitFor(() => StatusMachine.Instance.Status == AgentStatus.Normal, 40));
            Assert.True(WaitFor(() => ServerProxy.Instance.GetConfig(new[] { "AgentCaching" }) != null, 10));
            Assert.NotEqual(scan, ServerConfig.Instance.AgentSessionId);
            Assert.False(File.Exists(stopScript));
        }

        /// <summary>
        /// A session the server ended gives InvalidSession; the ping loop's SessionHello brings the
        /// status back to Normal and keeps the new id.
        /// </summary>
        [Fact]
        public void TheFirstReturnToNormalKeepsTheNewSessionId()
        {
            int old = StatusMachine.Instance.GetSessionId(ServerProxyType.ScanTask);
            ServerProxy.Instance.SessionQuit(old, ServerProxyType.ScanTask);
            Assert.Null(ServerProxy.Instance.GetConfig(new[] { "AgentCaching" }));
            Assert.Equal(AgentStatus.InvalidSession, StatusMachine.Instance.Status);

            Assert.True(WaitFor(() => StatusMachine.Instance.Status == AgentStatus.Normal && ServerConfig.Instance.AgentSessionId > 0, 10));
            Assert.NotEqual(old, ServerConfig.Instance.AgentSessionId);
            Assert.NotNull(ServerProxy.Instance.GetConfig(new[] { "AgentCaching" }));
        }

        [Fact]
        public void DataSenderSubmitsAStateEvaluatedScanResult()
        {
            int taskId;
            DataSender.getInstance().EnqueueForSubmit(ScanResult(out taskId), taskId);

            string received = null;
            Assert.True(WaitFor(() => (received = Received("TaskSubmitWithState", "TaskID", taskId)) != null, 20));
            string text = File.ReadAllText(received);
            Assert.Matches("<TaskState[^>]*>5</TaskState>", text);
            Assert.Matches("<ScanDetail[^>]*>Load</ScanDetail>", text);
            Assert.Matches("<CookedData[^>]*>85</CookedData>", text);
            Assert.Matches("<State[^>]*>5</State>", text);
        }

        [Fact]
        public void ResultsQueuedWhileTheServerIsDownAreCachedAndSentOnceItIsUp()
        {
            int taskId;
            string cached = null;
            server.Stop();
            try
            {
                DataSender.getInstance().EnqueueForSubmit(ScanResult(out taskId), taskId);
                Assert.True(WaitFor(() => (cached = Cached(DataPersistenceManager.FileNamePrefix_TData, "TaskID", taskId)) != null, 20));
            }
            finally
            {
                server.Start();
            }

            Assert.True(WaitFor(() => DataPersistenceManager.getInstance().SendPersistedData() && !File.Exists(cached), 40));
            Assert.NotNull(Received("TaskSubmitWithState", "TaskID", taskId));
        }

        [Fact]
        public void ACachedRemoteExecutionResultIsKeptWhileTheServerRejectsIt()
        {
            int jobId = random.Next(100000, 1000000);
            T_RemoteExecutionTaskResult[] results = { new T_RemoteExecutionTaskResult { RemoteExecutionTaskID = jobId, Status = "Completed", StatusMessage = "done" } };
            DataPersistenceManager.getInstance().submitToCacheRemoteExec_WLock(ref results);
            string cached = Cached(DataPersistenceManager.FileNamePrefix_RemoteEx, "RemoteExecutionTaskID", jobId);
            string status = Path.Combine(server.Folder, "status.txt");
            File.WriteAllText(status, "ServerBusy");
            try
            {
                Assert.False(DataPersistenceManager.getInstance().SendPersistedRemoteExecutionData());
                Assert.Equal(AgentStatus.ServerBusy, StatusMachine.Instance.Status);
                Assert.True(File.Exists(cached));
            }
            finally
            {
                File.Delete(status);
            }

            Assert.True(WaitFor(() => DataPersistenceManager.getInstance().SendPersistedRemoteExecutionData() && !File.Exists(cached), 30));
            Assert.NotNull(Received("RemoteExecutionTaskSubmit", "RemoteExecutionTaskID", jobId));
        }

        /// <summary>
        /// The interface discovery channel, which no other test uses, starts without a token.
        /// </summary>
        [Fact]
        public void JwtTokenManagerGetsAConfirmedTokenAndKeepsItEncrypted()
        {
            string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Branovik Technologies", "Windows Software Probe", "config", "ClientConfig.xml");
            if (File.Exists(store))
                File.Delete(store);
            ServerConfig.Instance.InterDiscoAuth = "";
            ServerConfig.Instance.Save();

            string token = JwtTokenManager.Instance.GetJwtToken(ServerProxyType.InterfaceDisco);

            Assert.NotEmpty(JwtDecoder.ReadToken(token).Id);
            Assert.Equal(token, ServerConfig.Instance.InterDiscoAuth);
            Assert.DoesNotContain(token.Split('.')[1], File.ReadAllText(store));
            Assert.Equal(token, new JwtClientConfig().ReadTokenFromProgramData(ServerProxyType.InterfaceDisco));
            ServerConfig.Instance.InterDiscoAuth = "";
            Assert.Equal(token, JwtTokenManager.Instance.GetJwtToken(ServerProxyType.InterfaceDisco));
        }

        [Fact]
        public void FileDownloaderFetchesAFileFromTheServersDownloadFolder()
        {
            string name = "file-" + Guid.NewGuid().ToString("N") + ".zip";
            byte[] content = new byte[5000];
            random.NextBytes(content);
            Directory.CreateDirectory(Path.Combine(server.Folder, "download"));
            File.WriteAllBytes(Path.Combine(server.Folder, "download", name), content);
            string local = Path.Combine(Utility.GetTempFolder(), name);

            FileDownloader.DownloadFromServer("/download/" + name, local);

            Assert.Equal(content, File.ReadAllBytes(local));
            Assert.Throws<IOException>(() => FileDownloader.DownloadFromServer("/download/missing-" + name, local));
            Assert.False(File.Exists(local));
        }

        [Fact]
        public void TimerReplacementFiresOnItsIntervalUnderCriticalThreads()
        {
            List<DateTime> fired = new List<DateTime>();
            TimerReplacement timer = new TimerReplacement("TimerReplacement test", null, 200);
            timer.Elapsed += () => { lock (fired) fired.Add(DateTime.Now); };
            timer.AutoReset = true;
            timer.Enabled = true;
            try
            {
                Assert.True(WaitFor(() => { lock (fired) return fired.Count >= 4; }, 10));
            }
            finally
            {
                timer.Dispose();
            }
            for (int i = 1; i < 4; i++)
                Assert.True((fired[i] - fired[i - 1]).TotalMilliseconds >= 180);
        }
    }
}

namespace Agent.Tests
{
    using dradaria.agent.framework.PatchManagement.Managers;
    using dradaria.agent.framework.PatchManagement.Objects;
    using dradaria.agent.framework.PatchManagement.Searchers;
    using dradaria.agent.framework.WindowsUpdate;
    using Ionic.Zip;

    /// <summary>
    /// 004 PatchManagement: the approval store, the third-party catalogue, the server's approval
    /// settings, metadata packages and the in-process Windows Update search, over files in the
    /// patch management folder beside the binaries. In the settings collection: a WUA searcher
    /// adjusts DiscoveryConfig.WUATimeOutInMins.
    /// </summary>
    [Collection("StatePriority")]
    public class PatchManagementTests
    {
        private static readonly AgentLog Log = new AgentLog(LogManager.GetLogger(typeof(PatchManagementTests)));

        /// <summary>
        /// A file of the patch management folder, which the agent creates.
        /// </summary>
        private static string PatchFile(string name)
        {
            Directory.CreateDirectory(Utility.GetPatchManagementFolder());
            return Path.Combine(Utility.GetPatchManagementFolder(), name);
        }

        [Fact]
        public void ApprovalsAreAddedUpdatedQueriedAndSavedToTheApprovalFile()
        {
            var approvals = new Approvals();
            var withFile = new PatchMetadata { Guid = "p1", Title = "One", IndexedFileInfo = new List<IndexedFileInfo> { new IndexedFileInfo(1) { Filename = "p1.exe" } } };
            var withoutFiles = new PatchMetadata { Guid = "p2", Title = "Two" };
            ApprovalsMngr.Instance.InstallSchedule = false;

            Assert.True(approvals.AddOrUpdate(Log, withFile, Mngr.Install, true));
            Assert.False(approvals.AddOrUpdate(Log, withoutFiles, Mngr.Install));
            Assert.False(approvals.AddOrUpdate(Log, new PatchMetadata { Guid = "p3" }, Mngr.Declined));
            // An update of an approval stored without a file list.
            Assert.True(approvals.AddOrUpdate(Log, withoutFiles, Mngr.Uninstall, true));
            try
            {
                Approvals.SerializeToFile(approvals);
                Approvals loaded = ApprovalsMngr.Instance.CurrentApprovals();

                string[] guids = { "p1", "p2", "p3" };
                Assert.Equal(new[] { true, true, false }, guids.Select(loaded.IsApproved));
                Assert.Equal(new[] { false, true, false }, guids.Select(loaded.IsApprovedForRemoval));
                Assert.Equal(new[] { false, false, true }, guids.Select(loaded.IsDeclined));
                Assert.Equal(new[] { Metric.State.Now, Metric.State.Now, Metric.State.Complete }, loaded.ApprovalsList.Select(m => m.CurrentState).ToArray());
                Assert.Equal("p1.exe", loaded.GetMetric("p1").IndexedFileInfo.Single().Filename);
                Assert.Equal(new[] { 1, 1, 1 }, new[] { loaded.InstallNowCount(), loaded.UninstallNowCount(), loaded.DeclinedCount() });

                // A backup that cannot be written (a folder in its place; Mono copies into a
                // folder, so one of the file's name in it too) keeps the approvals file
                Directory.CreateDirectory(Path.Combine(Approvals.ApprovalBackUpFile(), Path.GetFileName(Approvals.PatchApprovalFile)));
                Assert.False(Approvals.RemakeApprovalFile(new Approvals()));
                Assert.Equal(3, ApprovalsMngr.Instance.CurrentApprovals().ApprovalsList.Count);
            }
            finally
            {
                File.Delete(Approvals.PatchApprovalFile);
                if (Directory.Exists(Approvals.ApprovalBackUpFile())) Directory.Delete(Approvals.ApprovalBackUpFile(), true);
            }
        }

        private static string Application(string guid, string name, string installed, string latest, string released)
        {
            return string.Format("<Application Vendor='v1' Product_Name='{1}' Product_GUID='prod-{0}' Name='{1}' Title='{1}' Description='' "
                + "InstalledVersion='{2}' LatestVersion='{3}' EULA='' InfoURL='' RestartBehaviour='False' Removeable='True' MustBeInstalledExclusively='False' "
                + "installer='{0}' installer_url='http://download/{0}.exe' installer_filename='{0}.exe' installer_size='100' installer_platform='64' "
                + "DateInstalled='' DateReleased='{4}' superseding='' languagesSupported='en' RegistryKeyName='' />", guid, name, installed, latest, released);
        }

        [Fact]
        public void ThirdPartyCatalogueGivesMetadataToWriteAndReadAndListsTheAvailablePatches()
        {
            string catalogue = PatchFile("ThirdPartyApplications.xml");
            // The agent's managers create the metadata folder when they start (Mngr).
            Directory.CreateDirectory(Mngr.PatchMetadataDir);
            File.Delete(catalogue);
            Assert.Empty(ThirdPartyMngr.Instance.GetAvailablePatches());
            File.WriteAllText(catalogue, "<Applications dateFormat='invariant'><Vendor Name='Vendor One'>"
                + Application("tp1", "Viewer", "1.2.3", "1.10", "3/7/2024 14:05:09") + Application("tp2", "Editor", "5.0", "5", "3/7/2024")
                + "</Vendor></Applications>");
            try
            {
                Dictionary<string, PatchMetadata> installed, available;
                ThirdPartyMngr.Instance.GetThirdPartyMetadata(out installed, out available);
                Assert.Equal(new[] { "tp2" }, installed.Keys);
                Assert.Equal(new[] { "tp1" }, available.Keys);

                ThirdPartyMngr.Instance.WritePatchMetadata(available);
                PatchMetadata written = ThirdPartyMngr.Instance.ReadPatchMetadata()["tp1"];
                Assert.Equal(new[] { "Viewer (x64) 1.10", "Vendor One", "http://download/tp1.exe" },
                    new[] { written.Title, written.Products.Single().Parent.Name, written.IndexedFileInfo.Single().DownloadUrl });

                ThirdPartyPatch patch = ThirdPartyMngr.Instance.GetAvailablePatches().Single();
                Assert.Equal(new[] { "tp1", "Viewer", "Viewer (x64) 1.10", "tp1<*>Viewer (x64) 1.10<*><*>Not Installed" },
                    new[] { patch.PatchGuid, patch.Name, patch.Title, patch.MergedStringsForDto });
                Assert.Equal(new DateTime(2024, 3, 7, 14, 5, 9), patch.ReleaseDate);
            }
            finally
            {
                File.Delete(catalogue);
            }
        }

        [Fact]
        public void VersionsCompareByValuePartByPart()
        {
            Assert.True(new NormalizedVersion("") == new NormalizedVersion());
            Assert.True(new NormalizedVersion("10") == NormalizedVersion.Parse("10.0.0"));
            Assert.True(new NormalizedVersion("6.3.9600.0", 2) == new NormalizedVersion("6.3"));
            Assert.True(new NormalizedVersion("10.0.19045 S") == new NormalizedVersion("10.0.19045"));
            Assert.False(new NormalizedVersion("1.2") == new NormalizedVersion("1.2.1"));
            Assert.False(new NormalizedVersion("1.2.3") >= new NormalizedVersion("1.10"));
            Assert.True(new NormalizedVersion("1.2.3") <= new NormalizedVersion("1.10"));
        }

        [Fact]
        public void ServerApprovalSettingsGiveTheInstallUninstallAndDeclinedLists()
        {
            Func<string, string, string, T_Config> item = (guid, now, action) => new T_Config { Key1 = guid, Key2 = now, Values = new[] { action } };
            var config = new[]
            {
                new T_Config
                {
                    Key1 = "PatchApproval",
                    ComplexValues = new[] { item("g1", "True", "Install"), item("g2", "False", "Install"), item("g3", "True", "Uninstall"), item("g4", null, "Declined"), item("g5", null, "NotApproved") }
                }
            };

            var command = new ServerConfigCmd(config);

            Assert.Equal(new[] { "g1", "g2" }, command.GetInstall());
            Assert.Equal(new[] { "g1" }, command.GetInstallImmediate());
            Assert.Equal(new[] { "g3" }, command.GetUninstallImmediate());
            Assert.Equal(new[] { "g4" }, command.GetDeclined());
            Assert.Equal(new[] { "g5" }, command.GetNotApproved());
            Assert.Equal(new[] { 2, 1, 1, 1 }, new[] { command.GetInstallCount(), command.GetUninstallCount(), command.GetDeclineCount(), command.GetNotApprovedCount() });
        }

        [Fact]
        public void SecurityUpdatesPackageGivesTheUpdatesForThisArchitectureAndItsDotNet()
        {
            string arch = Environment.Is64BitOperatingSystem ? "x64" : "x86", otherArch = Environment.Is64BitOperatingSystem ? "x86" : "x64";
            string dotNetKey = @"SOFTWARE\AgentTests\PatchManagement\NDP\v4\Full";
            Func<string, string, string, string> update = (guid, title, architecture) => "<PatchMetadata><Guid>" + guid + "</Guid><Title>" + title + "</Title><Kbid>" + guid
                + "</Kbid><ProductGuid>a3c2375d-0c8a-42f9-bce0-28333e198407</ProductGuid><ClassificationGuid>0fa1201d-4330-4fa8-8ae9-b877473b6441</ClassificationGuid><Architecture>"
                + architecture + "</Architecture><IndexedFileInfo /></PatchMetadata>";
            string package = PatchFile("SecurityUpdates.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("SecurityUpdates.xml", "<WSUSScanResult>"
                    + "<DotNetFramework><Version>4.8</Version><Key>" + dotNetKey + "</Key><ValueName>Release</ValueName><Value>528040</Value></DotNetFramework>"
                    + "<DotNetFramework><Version>3.5</Version><Key>" + dotNetKey + "\\v35</Key><ValueName>Install</ValueName><Value>1</Value></DotNetFramework>"
                    + update("1001", "Security Update for Windows 10", arch) + update("1002", "Security Update for Windows 10", otherArch)
                    + update("1003", "Security Update for .NET Framework 3.5 and 4.8 for Windows 10", arch)
                    + update("1004", "Security Update for .NET Framework 3.5 for Windows 10", arch) + "</WSUSScanResult>");
                zip.Save(package);
            }
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(dotNetKey))
                {
                    key.SetValue("Release", 528049, RegistryValueKind.DWord);
                }

                SortedList<string, PatchMetadata> updates = new SecurityUpdatesSearcher(Log).SearchUpdates();

                Assert.Equal(new[] { "1001", "1003" }, updates.Keys);
                Assert.All(updates.Values, u => Assert.Equal(new object[] { "Security Updates", Metadata.MetadataOrigin.SecurityUpdates, false },
                    new object[] { u.Classification, u.Origin, u.IsInstalled }));
            }
            finally
            {
                File.Delete(package);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\AgentTests\PatchManagement", false);
            }
        }

        [Fact]
        public void CombinedCriteriaSearchFindsMissingAndInstalledUpdatesWithTheirHistoryInProcess()
        {
            string catalog = Path.GetTempFileName();
            File.WriteAllText(catalog, @"<Catalog>
  <Update Id='m1' Title='Missing' Date='2024-01-09T00:00:00Z'><KB>5001234</KB></Update>
  <Update Id='m2' Title='Failed' Date='2024-01-09T00:00:00Z' AutoSelectOnWebSites='1'><KB>5001235</KB></Update>
  <Update Id='i1' Title='Installed' Date='2023-12-12T00:00:00Z' Installed='1' />
  <Update Id='i2' Title='Installed recommended' Date='2023-12-12T00:00:00Z' Installed='1' AutoSelectOnWebSites='1' />
  <History UpdateID='m2' Date='2024-01-10T00:00:00Z' Result='Failed' />
</Catalog>");
            string before = Environment.GetEnvironmentVariable(WUApiLib.Catalog.PathVariable);
            Environment.SetEnvironmentVariable(WUApiLib.Catalog.PathVariable, catalog);
            try
            {
                SortedList<string, PatchMetadata> updates = new CombinedCriteriaWUASearcher(Log).SearchUpdates();

                Assert.Equal(new[] { "i1", "i2", "m1", "m2" }, updates.Keys);
                Assert.Equal(new[] { UpdateStatus.Installed, UpdateStatus.Installed, UpdateStatus.NotInstalled, UpdateStatus.Failed },
                    updates.Values.Select(u => u.HistoricalUpdateStatus).ToArray());
                Assert.Equal("5001234", updates["m1"].Kbid);
            }
            finally
            {
                Environment.SetEnvironmentVariable(WUApiLib.Catalog.PathVariable, before);
                File.Delete(catalog);
            }
        }
    }
}

namespace Agent.Tests
{
    using dradaria.agent.framework.PatchManagement.Persistence;
    using dradaria.agent.framework.WindowsUpdate;
    using dradaria.agent.framework.WindowsUpdate.LocalUpdates;

    /// <summary>
    /// 004 WindowsUpdate: the installed updates and the pending reboot Windows records in the
    /// registry (Mono's), and the patch detection error store. The Windows folder is set (windir),
    /// so they run alone.
    /// </summary>
    [Collection("ProcessEnvironment")]
    public class WindowsUpdateTests
    {
        private static readonly IAgentLog Log = new AgentLog(LogManager.GetLogger(typeof(WindowsUpdateTests)));

        [Fact]
        public void LocalUpdateAddsTheUpdatesTheRegistryRecordsAsInstalled()
        {
            string product = @"SOFTWARE\Microsoft\Updates\AgentTests-" + Guid.NewGuid().ToString("N");
            foreach (string kb in new[] { "KB5009999", "KB5001234" })
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(product + "\\" + kb))
                {
                    key.SetValue("PackageName", "Installed " + kb);
                    key.SetValue("InstalledDate", "20240115");
                }
            }
            var updates = new List<UpdateInfo> { new UpdateInfo { UpdateId = "u1", Title = "Missing", KbArticleIDs = new[] { "5001234" } } };
            try
            {
                new LocalUpdate().GetInstalledUpdates(ref updates);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(product);
            }

            UpdateInfo installed = updates.Single(u => u.KbArticleIDs.Contains("KB5009999"));
            Assert.Equal(new object[] { "Installed KB5009999", true, SearchSource.Registry, new DateTime(2024, 1, 15).ToLocalTime().Date },
                new object[] { installed.Title, installed.IsInstalled, installed.SearchSource, installed.Date.Value.Date });
            Assert.DoesNotContain(updates, u => u.KbArticleIDs.Contains("KB5001234"));
            Assert.Equal("Missing", updates.Single(u => u.UpdateId == "u1").Title);
        }

        [Fact]
        public void TheLogMonitorReportsAPendingRebootWhileTheRebootRequiredKeyExists()
        {
            const string rebootRequired = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired";
            string windir = Environment.GetEnvironmentVariable("windir");
            Environment.SetEnvironmentVariable("windir", Path.GetTempPath());
            try
            {
                Registry.LocalMachine.CreateSubKey(rebootRequired).Close();
                Assert.True(new WindowsUpdateLogMonitor(Log).IsRebootAfterLastInstall());
                Registry.LocalMachine.DeleteSubKeyTree(rebootRequired);
                Assert.False(new WindowsUpdateLogMonitor(Log).IsRebootAfterLastInstall());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(rebootRequired, false);
                Environment.SetEnvironmentVariable("windir", windir);
            }
        }

        /// <summary>
        /// A store from before the error list is dropped when the store is opened; a current one is kept.
        /// </summary>
        [Theory]
        [InlineData("<PatchDetectionError><ErrorTimeLocal>2024-01-09T00:00:00</ErrorTimeLocal></PatchDetectionError>", false)]
        [InlineData("<PatchDetectionError><ErrorTimeLocal>2024-01-09T00:00:00</ErrorTimeLocal><Errors><string>0x80240032</string></Errors></PatchDetectionError>", true)]
        public void OpeningThePatchDetectionErrorStoreDropsAStoreWithoutItsErrorList(string store, bool kept)
        {
            Directory.CreateDirectory(Utility.GetPatchManagementFolder());
            string path = Path.Combine(Utility.GetPatchManagementFolder(), "PatchDetectionError.xml");
            File.WriteAllText(path, store);

            new PatchDetectionErrorProvider(Log);

            Assert.Equal(kept, File.Exists(path));
            File.Delete(path);
        }
    }
}

namespace Agent.Tests
{
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using dradaria.agent.framework.ssh;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Debian's OpenSSH server on a free loopback port, with a host key and a config of its own,
    /// for a test user with a password (created when missing).
    /// </summary>
    public class SshServerFixture : IDisposable
    {
        public const string User = "agentssh";
        public const string Password = "agent-ssh-test-1";
        public readonly string Host;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sshd-" + Guid.NewGuid().ToString("N"));
        private readonly Process server;

        private static int Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public SshServerFixture()
        {
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory("/run/sshd");
            if (Run("id", "-u " + User) != 0)
                Run("useradd", "-m -s /bin/sh " + User);
            Assert.Equal(0, Run("sh", "-c \"echo " + User + ":" + Password + " | chpasswd\""));
            string hostKey = Path.Combine(folder, "hostkey");
            Assert.Equal(0, Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + hostKey));
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string config = Path.Combine(folder, "sshd_config");
            File.WriteAllText(config, string.Join("\n", "Port " + port, "ListenAddress 127.0.0.1", "HostKey " + hostKey,
                "PidFile " + Path.Combine(folder, "sshd.pid"), "UsePAM no", "PasswordAuthentication yes", "KbdInteractiveAuthentication no",
                "AllowUsers " + User, "Subsystem sftp internal-sftp", ""));
            server = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -e -f " + config) { UseShellExecute = false, RedirectStandardError = true });
            server.ErrorDataReceived += (sender, e) => { };
            server.BeginErrorReadLine();
            Host = "127.0.0.1:" + port;
            DateTime end = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Assert.True(DateTime.Now < end && !server.HasExited, "the SSH server did not start");
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// 004 ssh/: SSH sessions through the session handler stand-in (stubs/SshSessionHandler, in the
    /// binaries' ssh folder), which SshPipeHandler starts and talks to over its named pipe. The
    /// handler is shared by every SshClient, so these run one after another.
    /// </summary>
    public class SshTests : IClassFixture<SshServerFixture>
    {
        private static readonly IAgentLog Log = new AgentLog(LogManager.GetLogger(typeof(SshTests)));
        private readonly SshServerFixture server;

        public SshTests(SshServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Keeps each raw response of the handler.
        /// </summary>
        private class RecordingPipeHandler : SshPipeHandler
        {
            public readonly List<string> Responses = new List<string>();

            public RecordingPipeHandler() : base(Log)
            {
            }

            protected override async Task<string> SendRequestWithTimeoutAsync(object request, bool waitForResponse, int timeoutSeconds = 300)
            {
                string response = await base.SendRequestWithTimeoutAsync(request, waitForResponse, timeoutSeconds);
                Responses.Add(response);
                return response;
            }
        }

        private void InSession(Action<SshClient> action)
        {
            SshClient.AcquireSSHProcess();
            try
            {
                using (SshClient client = new SshClient(SshServerFixture.User, SshServerFixture.Password, server.Host, SshConnectType.Password))
                {
                    Assert.True(client.Connect());
                    action(client);
                }
            }
            finally
            {
                SshClient.ReleaseSSHProcess();
            }
        }

        [Fact]
        public void APasswordSessionRunsTwoCommandsWithTheirOutputAndExitCodes()
        {
            InSession(client =>
            {
                JObject first = JObject.Parse(client.RunCommand("echo one").Result);
                SshCommand second = client.CreateCommand("echo two; exit 3");
                second.Execute();

                Assert.Equal(new object[] { "one\n", 0, "two\n", 3 }, new object[] { (string)first["result"], (int)first["code"], second.Result, second.ExitStatus });
            });
        }

        [Fact]
        public void AFailingCommandGivesItsExitCodeAndErrorText()
        {
            InSession(client =>
            {
                SshCommand command = client.CreateCommand("ls /no-such-folder");
                command.Execute();

                Assert.Equal(2, command.ExitStatus);
                Assert.Contains("No such file or directory", command.Error);
            });
        }

        [Fact]
        public void UploadPutsTheFileOnTheServer()
        {
            string local = Path.GetTempFileName();
            string remote = "/tmp/agent-ssh-" + Guid.NewGuid().ToString("N");
            File.WriteAllText(local, "uploaded " + remote);
            try
            {
                InSession(client => Assert.True(client.Upload(local, remote)));
                Assert.Equal("uploaded " + remote, File.ReadAllText(remote));
            }
            finally
            {
                File.Delete(local);
                File.Delete(remote);
            }
        }

        [Fact]
        public void AWrongPasswordGivesTheHandlersError()
        {
            RecordingPipeHandler handler = new RecordingPipeHandler();
            try
            {
                using (SshClient client = new SshClient(SshServerFixture.User, "wrong", server.Host, SshConnectType.Password, handler, Log))
                {
                    Assert.False(client.Connect());
                }
            }
            finally
            {
                SshClient.ReleaseSSHProcess();
            }

            JObject response = JObject.Parse(handler.Responses.First());
            Assert.Equal(1, (int)response["code"]);
            Assert.Contains("Permission denied", (string)response["error"]);
        }

        [Fact]
        public void TheHandlerIsToldItsPipeAndFindsOpenSSLFirstOnThePath()
        {
            SshPipeHandler handler = new SshPipeHandler(Log);
            ProcessStartInfo start = new ProcessStartInfo();
            handler.SetOpenSSLEnvironmentVariables(start);

            SshUtil util = new SshUtil(Log);
            Assert.Equal(handler.PipeName, start.EnvironmentVariables["SSH_HANDLER_PIPE_NAME"]);
            Assert.Equal(util.GetOpensslOverrideDllName(), start.EnvironmentVariables["GO_OPENSSL_VERSION_OVERRIDE"]);
            Assert.Equal(util.GetOpenSSLBinFolder() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"), start.EnvironmentVariables["PATH"]);
        }

        [Fact]
        public void AcquiringStartsOneHandlerThatTheLastReleaseStops()
        {
            string path = new SshUtil(Log).GetSSHSessionHandlerPath();
            SshClient.AcquireSSHProcess();
            SshClient.AcquireSSHProcess();
            Process handler = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).Single(p => p.MainModule.FileName == path);
            try
            {
                SshClient.ReleaseSSHProcess();
                Assert.False(handler.HasExited);
            }
            finally
            {
                SshClient.ReleaseSSHProcess();
            }
            Assert.True(handler.WaitForExit(10000));
        }
    }
}

namespace Agent.Tests
{
    using System.Diagnostics;
    using System.Net.NetworkInformation;
    using System.Runtime.Remoting;
    using System.Threading;
    using dradaria.agent.framework.CommandPromptManager;

    /// <summary>
    /// 004 CommandPromptManager/ over the console helper stand-in (stubs/DaldaLor, DaldaLor64.exe
    /// beside the tests), and AssetDiscovery: the local discovery of RemoteExecutionWrapper and the
    /// collector registry.
    /// </summary>
    public class CommandPromptAndDiscoveryTests
    {
        private static readonly AgentLog Log = new AgentLog(LogManager.GetLogger(typeof(CommandPromptAndDiscoveryTests)));

        [Fact]
        public void ACommandPromptSessionRelaysTwoCommandsUntilItStops()
        {
            string sid = "S-" + Guid.NewGuid().ToString("N");
            CommandPromptManager manager = new CommandPromptManager(sid);
            Process helper = Process.GetProcessById(manager.StartCommandPromptManager(-1, Log, false));

            manager.SendText2CommandPromptManager("echo one\r", Log);
            manager.SendText2CommandPromptManager("echo two\r", Log);
            string output = "";
            for (int i = 0; i < 100 && !output.Contains("one\ntwo\n"); i++)
            {
                Thread.Sleep(100);
                output += Encoding.UTF8.GetString(manager.GetBufferCommandPromptManager(false, Log));
            }
            Assert.Equal("one\ntwo\n", Encoding.UTF8.GetString(manager.GetBufferCommandPromptManager(true, Log)));
            Assert.Throws<RemotingException>(() => new CommandPromptManager(sid));

            manager.StopAgentCommandPromptManager(Log);
            Assert.True(helper.WaitForExit(10000));
            Assert.Equal("failed", manager.GetConsoleParams(Log)["status"]);
            Assert.Null(manager.GetBufferCommandPromptManager(true, Log));
        }

        [Fact]
        public void LocalDiscoveryGivesTheOSAndEachNetworkAdapter()
        {
            var os = new Dictionary<string, string>();
            var nacs = new List<Dictionary<string, string>>();
            var adapters = new List<Dictionary<string, string>>();

            Assert.True(RemoteExecutionWrapper.ExecuteOSDiscoveryLocal(os, Log));
            bool found = RemoteExecutionWrapper.ExecuteNetworkDiscoveryLocal(nacs, adapters, Log);

            Assert.Equal("Microsoft Windows", os["ReportedOS"]);
            Assert.Equal(Environment.OSVersion.Version.ToString(), os["Version"]);
            string[] macs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel && n.NetworkInterfaceType != NetworkInterfaceType.Unknown)
                .Select(n => string.Join(":", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")))).ToArray();
            Assert.Equal(macs.Length > 0, found);
            Assert.Equal(macs, nacs.Select(n => n["MACAddress"]));
            Assert.Equal(macs, adapters.Select(a => a["MACAddress"]));
        }

        [Fact]
        public void TheRegisteredDomainBuilderGivesTheDomainCollector()
        {
            AssetDiscoFactory.Instance.RegisterAssetCollectorBuilder(new NADomainScanner.NADomainBuilder());

            IAssetCollector collector = AssetDiscoFactory.Instance.GetAssetCollector(AssetDiscoFactory.AssetCollectorType.ADDomain);
            Assert.IsType<NADomainScanner>(collector);
            Assert.Equal(AssetDiscoFactory.AssetCollectorType.ADDomain, collector.CollectorType);
            Assert.Single(AssetDiscoFactory.Instance.GetAssetCollectors(new[] { AssetDiscoFactory.AssetCollectorType.ADDomain, AssetDiscoFactory.AssetCollectorType.PortProbe }));
            // Mono has no Active Directory domain: the scan ends in its own error path, with no tables.
            Assert.Empty(collector.GetAssetDiscoData().CimDataArray);
        }
    }
}

namespace Agent.Tests
{
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.Remoting;
    using System.Threading;
    using System.Xml.Linq;
    using dradaria.agent.framework.Communication.APC.ClientSide;
    using dradaria.agent.framework.Communication.DataStructures;
    using dradaria.agent.framework.Communication.SIS;

    /// <summary>
    /// Two probes: this framework's probe side in AgentHost processes of their own, started as a
    /// probe's service starts it (no task, DeployType probe), each in a folder of its own and with
    /// the SIS stand-in of the ServerLink collection. The agent (this process) starts its SIS
    /// download queues, as its host does.
    /// </summary>
    public class ProbeFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "Probes-" + Guid.NewGuid().ToString("N"));
        public readonly ProbeRepositoryEndpoint[] Probes = new ProbeRepositoryEndpoint[2];
        private readonly List<Process> processes = new List<Process>();

        public ProbeFixture()
        {
            SISClient.Instance.Start();
            ThirdPartySISClient.Instance.Start();
            ApplianceConfig.Instance.SISServerURL = SisUrl;
            // The wait for a SIS download that never notifies (direct SIS turned off)
            ApplianceConfig.Instance.SISDownloadTimeoutMilliseconds = 2000;
            ApplianceConfig.Instance.Save();
            ManualResetEvent[] started = { new ManualResetEvent(false), new ManualResetEvent(false) };
            for (int i = 0; i < 2; i++)
                Probes[i] = Start(i, started[i]);
            Assert.True(WaitHandle.WaitAll(started, 60000), "the probes did not start");
        }

        public static string SisUrl
        {
            get { return "http://127.0.0.1:" + ServerConfig.Instance.Port + "/sis"; }
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The probe's folder: bin (the host and the framework), config, Repository.
        /// </summary>
        public string ProbeFolder(int index)
        {
            return Path.Combine(Folder, "probe" + index);
        }

        private ProbeRepositoryEndpoint Start(int index, ManualResetEvent started)
        {
            int port = FreePort();
            string key = (201 + index).ToString();
            processes.Add(StartProbe(ProbeFolder(index), key, port, "", started));
            // Probes are told apart by host: both listen on every loopback address
            return new ProbeRepositoryEndpoint("127.0.0." + (index + 1), port, key);
        }

        /// <summary>
        /// AgentHost as a probe's service in folder, as appliance key with these settings added to its
        /// ApplianceConfig.xml; started is set once its repository listens on port.
        /// </summary>
        internal static Process StartProbe(string folder, string key, int port, string settings, ManualResetEvent started)
        {
            string bin = Path.Combine(folder, "bin"), config = Path.Combine(folder, "config");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(config);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                if (file.EndsWith(".dll") || file.EndsWith("AgentHost.exe") || file.EndsWith("log4net.config"))
                    File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(config, "ApplianceConfig.xml"), "<ApplianceConfig><ApplianceID>" + key + "</ApplianceID><DeployType>probe</DeployType><SISServerURL>" + SisUrl + "</SISServerURL>" + settings + "</ApplianceConfig>");
            File.WriteAllText(Path.Combine(config, "ServerConfig.xml"), "<ServerConfig><Protocol>http</Protocol><ServerIP>127.0.0.1</ServerIP><Port>" + ServerConfig.Instance.Port + "</Port></ServerConfig>");
            File.WriteAllText(Path.Combine(config, "ProbeRepositoryConfig.xml"), "<ProbeRepositoryConfig><Port>" + port + "</Port></ProbeRepositoryConfig>");

            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "AgentHost.exe") + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process probe = Process.Start(info);
            probe.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("Probe repository of appliance")) started.Set(); };
            probe.BeginOutputReadLine();
            return probe;
        }

        public void Dispose()
        {
            // Its app domain is unloaded now: an unload left to the finalizer deadlocks on Mono
            ProbeRepositoryContractRemotingAdapter.Instance.Dispose();
            ApplianceConfig.Instance.SISServerURL = null;
            ApplianceConfig.Instance.ProbeRepositoryEndpoints = new ProbeRepositoryEndpointList();
            ApplianceConfig.Instance.Save();
            foreach (Process probe in processes)
            {
                probe.Kill();
                probe.WaitForExit();
            }
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Repository downloads: from the probes of the ranking, from SIS (the ServerLink stand-in's
    /// sis folder) and from URLs; the GenericFiles catalog and the accepted thumbprints.
    /// </summary>
    [Collection("ServerLink")]
    public class DownloadTests : IClassFixture<ProbeFixture>
    {
        private static readonly Random random = new Random();
        private readonly ManagementServerFixture server;
        private readonly ProbeFixture probes;

        public DownloadTests(ManagementServerFixture server, ProbeFixture probes)
        {
            this.server = server;
            this.probes = probes;
        }


        /// <summary>
        /// The probes the agent is given, with their priorities (null: none).
        /// </summary>
        private static void UseProbes(params Tuple<ProbeRepositoryEndpoint, int?>[] probesAndPriorities)
        {
            ApplianceConfig.Instance.ProbeRepositoryEndpoints = new ProbeRepositoryEndpointList();
            ApplianceConfig.Instance.ProbeVersions = new ProbeVersionList();
            foreach (var probe in probesAndPriorities)
            {
                ApplianceConfig.Instance.ProbeRepositoryEndpoints.Add(probe.Item1);
                if (probe.Item2 != null)
                    ApplianceConfig.Instance.ProbeVersions.Add(probe.Item1.Host, new Version(9, 0), probe.Item2.Value);
            }
            ApplianceConfig.Instance.Save();
        }

        private static Tuple<ProbeRepositoryEndpoint, int?> Probe(ProbeRepositoryEndpoint endpoint, int? priority)
        {
            return Tuple.Create(endpoint, priority);
        }

        /// <summary>
        /// A file of random bytes at path under the folder, described by its size and SHA-1.
        /// </summary>
        private static FileDescription NewFile(string folder, string path, int size, string resourcePath = null)
        {
            string file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            byte[] bytes = new byte[size];
            random.NextBytes(bytes);
            File.WriteAllBytes(file, bytes);
            FileDescription fd = new FileDescription(resourcePath ?? path) { Size = size, Checksum = SHA1Helper.ComputeFileChecksum(file, null) };
            File.Delete(fd.LocalPath);
            return fd;
        }

        private string SisFolder
        {
            get { return Path.Combine(server.Folder, "sis"); }
        }

        private void WriteRepositoryXml(int genericFiles, int thumbprints)
        {
            new XElement("repository", new XElement("item", new XAttribute("type", "GenericFiles"), new XAttribute("timestamp", genericFiles)),
                new XElement("item", new XAttribute("type", "AcceptedThumbprints"), new XAttribute("timestamp", thumbprints))).Save(Path.Combine(SisFolder, "Repository.xml"));
            // A day has passed: the agent fetches Repository.xml again
            ApplianceConfig.Instance.RepositoryTimestamp = DateTime.Now.AddDays(-2).Ticks;
        }

        private static ProbeRepositoryEndpoint Unreachable()
        {
            return new ProbeRepositoryEndpoint("127.0.0.3", ProbeFixture.FreePort(), "201");
        }

        [Fact]
        public void GetResourceTakesTheFileInBlocksFromTheRunningProbeWhichFetchesItFromSisFirst()
        {
            FileDescription fd = NewFile(SisFolder, "probefile.bin", 600000);
            ProbeRepositoryEndpoint probe = probes.Probes[0];

            // The probe's answers, asked as the agent asks them
            var handle = AppDomainFactory.LoadInNewDomain(Utility.GetDllPath(typeof(ProbeRepositoryClientCalls)), typeof(ProbeRepositoryClientCalls).FullName);
            try
            {
                handle.Execute("AllowBranovikChannel", probe.Port, 10000, probe.AuthenticationKey);
                Func<DownloadStatus> ask = () => handle.Execute<RepositoryResourceDownloadInfo>("GetRepositoryResourceDownloadInfo", probe.Host, probe.Port, APCRemotingChannel.Instance.ContractName, fd, 0, 1).Status;
                Assert.Contains(ask(), new[] { DownloadStatus.Queued, DownloadStatus.Downloading });
                Assert.True(ServerLinkTests.WaitFor(() => ask() == DownloadStatus.Completed, 30));
            }
            finally
            {
                handle.Unload();
            }

            // An unreachable probe without a priority ranks behind it
            UseProbes(Probe(Unreachable(), null), Probe(probe, 1));
            Assert.True(AbstractDownloader.Instance.GetResource(new WorkPayload(), fd, DownloadType.GenericFiles));
            Assert.True(fd.IsValid);
            Assert.Equal(probe, ApplianceConfig.Instance.ProbeRepositoryEndpoints.CurrentEndpoint);
        }

        [Fact]
        public void WithNoProbeReachableTheFileComesFromSisUnlessDirectSisIsOff()
        {
            FileDescription fd = NewFile(SisFolder, "sisfile.bin", 1000);
            UseProbes(Probe(Unreachable(), 1));
            Assert.True(AbstractDownloader.Instance.GetResource(new WorkPayload(), fd, DownloadType.GenericFiles));
            Assert.True(fd.IsValid);

            File.Delete(fd.LocalPath);
            ApplianceConfig.Instance.Test_DisableSISDownload = true;
            try
            {
                var e = Assert.Throws<RepositoryResourceDownloadException>(() => AbstractDownloader.Instance.GetResource(new WorkPayload(), fd, DownloadType.GenericFiles));
                Assert.Equal("Download failed", e.Message);
                Assert.False(fd.IsValid);
            }
            finally
            {
                ApplianceConfig.Instance.Test_DisableSISDownload = false;
            }
        }

        /// <summary>
        /// 50 large (.exe, .zip) URL downloads pass, then they are blocked, other files are not.
        /// </summary>
        [Fact]
        public void UrlDownloadsGoThroughTheThirdPartyQueueUntilItsLargeDownloadQuota()
        {
            UseProbes();
            FileDescription tool = NewFile(SisFolder, "tool.exe", 100, ProbeFixture.SisUrl + "/tool.exe");
            FileDescription text = NewFile(SisFolder, "note.txt", 100, ProbeFixture.SisUrl + "/note.txt");
            for (int i = 0; i < 50; i++)
            {
                File.Delete(tool.LocalPath);
                Assert.True(AbstractDownloader.Instance.GetResource(new WorkPayload(), tool, DownloadType.URL));
            }
            Assert.True(tool.IsValid);
            for (int i = 0; i < 2; i++)
            {
                File.Delete(tool.LocalPath);
                Assert.Throws<RepositoryResourceDownloadException>(() => AbstractDownloader.Instance.GetResource(new WorkPayload(), tool, DownloadType.URL));
            }
            Assert.True(AbstractDownloader.Instance.GetResource(new WorkPayload(), text, DownloadType.URL));
        }

        [Fact]
        public void TheGenericFilesCatalogFollowsRepositoryXmlAndAnswersByTypeIdArchitectureAndAgentVersion()
        {
            UseProbes();
            Func<int, XElement> catalog = timeStamp => new XElement("GenericFiles", new XAttribute("TimeStamp", timeStamp),
                new XElement("Range", new XAttribute("Name", "1.0"), new XAttribute("MinimumVersion", "1.0.0.0"), new XAttribute("MaximumVersion", "1.9.0.0"),
                    GenericFile("Tool", "T1", "x64", "2.0", "tool2.zip"), GenericFile("Tool", "T2", "x64", "1.0", "tool1.zip"),
                    GenericFile("Tool", "T1", "x86", "2.0", "tool2-32.zip"), GenericFile("Other", "O1", "x64", "1.0", "other.zip")),
                new XElement("Range", new XAttribute("Name", "9.0"), new XAttribute("MinimumVersion", "9.0.0.0"), new XAttribute("MaximumVersion", "9.9.0.0"),
                    GenericFile("Tool", "T9", "x64", "9.0", "tool9.zip")));
            string local = Path.Combine(Utility.GetTempFolder(), "GenericFiles.xml");
            File.Delete(local);
            catalog(100).Save(Path.Combine(SisFolder, "GenericFiles.xml"));
            WriteRepositoryXml(100, 1);
            bool downloaded;
            Assert.True(AbstractDownloader.Instance.UpdateCatalogGenericFilesNew(out downloaded));
            Assert.True(downloaded);
            Assert.Equal("100", XElement.Load(local).Attribute("TimeStamp").Value);

            catalog(200).Save(Path.Combine(SisFolder, "GenericFiles.xml"));
            Assert.True(AbstractDownloader.Instance.UpdateCatalogGenericFilesNew(out downloaded));
            Assert.False(downloaded);
            WriteRepositoryXml(200, 1);
            Assert.True(AbstractDownloader.Instance.UpdateCatalogGenericFilesNew(out downloaded));
            Assert.True(downloaded);
            Assert.Equal("200", XElement.Load(local).Attribute("TimeStamp").Value);

            GenericFileContentHelper helper = GenericFileContentHelper.Instance;
            Assert.Equal(@"GenericFiles\1.0\tool2.zip", helper.GetGenericFileComponent("Tool", "T1", "x64").FileName);
            Assert.Equal(new[] { "1.0", "2.0" }, helper.GetGenericFileComponentS("tool", "x64").Select(c => c.GenericFileVersion));
            Assert.Equal("T1", helper.GetGenericFileComponent("Tool", "x64", new Version("2.0")).FileId);
            Assert.Null(helper.GetGenericFileComponent("Tool", "T9", "x64"));
        }

        private static XElement GenericFile(string type, string id, string architecture, string version, string name)
        {
            return new XElement("GenericFile", new XAttribute("Type", type), new XAttribute("FileID", id), new XAttribute("Architecture", architecture),
                new XAttribute("Version", version), new XAttribute("Name", name), new XAttribute("Checksum", "00"), new XAttribute("Size", 1));
        }

        [Fact]
        public void UpdateThumbprintsXmlFetchesAMissingOrOutdatedFile()
        {
            UseProbes();
            string local = Path.Combine(Utility.GetTempFolder(), "AcceptedThumbprints.xml");
            Directory.CreateDirectory(Path.Combine(SisFolder, "Misc"));
            new XElement("AcceptedThumbprints", new XAttribute("TimeStamp", 2)).Save(Path.Combine(SisFolder, "Misc", "AcceptedThumbprints.xml"));
            File.Delete(local);
            AbstractDownloader.Instance.UpdateThumbprintsXml();
            Assert.Equal("2", AbstractDownloader.Instance.GetThumbprintsTimestamp(local));

            new XElement("AcceptedThumbprints", new XAttribute("TimeStamp", 1)).Save(local);
            WriteRepositoryXml(100, 2);
            AbstractDownloader.Instance.UpdateThumbprintsXml();
            Assert.Equal("2", AbstractDownloader.Instance.GetThumbprintsTimestamp(local));
        }

        [Fact]
        public void AProbeRefusesAClientWithTheWrongAuthenticationKeyOrNone()
        {
            ProbeRepositoryEndpoint probe = probes.Probes[0];
            FileDescription fd = new FileDescription("none.bin");
            foreach (string key in new[] { "wrong", null })
            {
                var e = Assert.Throws<RemotingException>(() => ProbeRepositoryContractRemotingAdapter.Instance.DeleteRepositoryResource(new ProbeRepositoryEndpoint(probe.Host, probe.Port, key), fd));
                Assert.Equal("Invalid authentication key", e.Message);
            }
            Assert.False(ProbeRepositoryContractRemotingAdapter.Instance.DeleteRepositoryResource(probe, fd));
        }

        /// <summary>
        /// GetResourceAgent goes down the ranking until a probe has the installer in its agent cache,
        /// and ranks again when a priority changed.
        /// </summary>
        [Fact]
        public void GetResourceAgentTakesTheInstallerFromTheFirstRankedProbeThatHasIt()
        {
            FileDescription fd = NewFile(Path.Combine(probes.ProbeFolder(1), "Repository", "quavotia", "9.0.1"), "AgentSetup.exe", 1000);
            fd.Version = "9.0.1";
            string target = Path.Combine(Utility.GetTempFolder(), "agent", "AgentSetup.exe");
            UseProbes(Probe(probes.Probes[0], 1), Probe(probes.Probes[1], 2));
            Assert.Equal(AgentResourceStatus.Downloaded, AbstractDownloader.Instance.GetResourceAgent(fd, target));
            Assert.True(fd.IsFileValid(target));
            Assert.Equal(probes.Probes[0], ApplianceConfig.Instance.ProbeRepositoryEndpoints.CurrentEndpoint);

            ApplianceConfig.Instance.ProbeVersions = new ProbeVersionList();
            ApplianceConfig.Instance.ProbeVersions.Add(probes.Probes[0].Host, new Version(9, 0), 2);
            ApplianceConfig.Instance.ProbeVersions.Add(probes.Probes[1].Host, new Version(9, 0), 1);
            Assert.Equal(AgentResourceStatus.Downloaded, AbstractDownloader.Instance.GetResourceAgent(fd, target));
            Assert.Equal(probes.Probes[1], ApplianceConfig.Instance.ProbeRepositoryEndpoints.CurrentEndpoint);
        }
    }
}

namespace Agent.Tests
{
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Threading;
    using dradaria.agent.framework.rpc;
    using dradaria.agent.framework.xmpp;
    using Ionic.Zip;

    /// <summary>
    /// examples/AgentHost run with no task, as the agent service runs: a copy of the binaries in
    /// "Windows Agent/bin" (the install layout FileSubmit collects from), logged in to the
    /// management server stand-in's connection manager as appliance 101. The programs it starts
    /// share a temporary folder (TMPDIR), where the reactive helper's IPC channel lives.
    /// </summary>
    internal sealed class AgentService : IDisposable
    {
        public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "AgentService-" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly StringBuilder Output = new StringBuilder();
        public Process Host;
        private readonly string server;
        private readonly HashSet<string> before;
        private readonly List<Process> programs = new List<Process>();
        private int pushes;

        /// <summary>
        /// Environment variables of the programs it starts, beside TMPDIR.
        /// </summary>
        public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

        public AgentService(string serverFolder)
        {
            server = serverFolder;
            before = new HashSet<string>(Directory.GetFiles(Path.Combine(server, "received")));
            string bin = Directory.CreateDirectory(Path.Combine(Agent, "bin")).FullName;
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => Regex.IsMatch(f, @"\.(dll|exe|config)$")))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(Agent, "Temp"));
            Directory.CreateDirectory(Path.Combine(Agent, "config"));
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            int port = ServerConfig.Instance.Port;
            File.WriteAllText(Path.Combine(Agent, "config", "ServerConfig.xml"), "<ServerConfig><Protocol>http</Protocol><ServerIP>127.0.0.1</ServerIP><Port>" + port + "</Port></ServerConfig>");
            File.WriteAllText(Path.Combine(Agent, "config", "DiscoveryConfig.xml"), "<DiscoveryConfig><AssetDiscoApplianceID>102</AssetDiscoApplianceID></DiscoveryConfig>");
            File.WriteAllText(Path.Combine(Agent, "config", "ApplianceConfig.xml"), "<ApplianceConfig><ApplianceID>101</ApplianceID><LogLevel>5</LogLevel><IsManaged>true</IsManaged>"
                + "<PasswordEncrypt>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("xmpp secret")) + "</PasswordEncrypt><XMPPHeartBeat>1</XMPPHeartBeat>"
                + "<DirectBoshUrlScheme1>http</DirectBoshUrlScheme1><DirectBoshPort1>" + port + "</DirectBoshPort1>"
                + "<DirectBoshUrlScheme2>http</DirectBoshUrlScheme2><DirectBoshPort2>" + port + "</DirectBoshPort2>"
                + "<XMPPInitialReconnectDelay>6</XMPPInitialReconnectDelay><XMPPMaxReconnectDelay>6</XMPPMaxReconnectDelay></ApplianceConfig>");
            File.WriteAllText(Path.Combine(server, "xmpp-users.txt"), "101 xmpp secret\n");
            Directory.CreateDirectory(Path.Combine(server, "push"));
        }

        public string Agent
        {
            get { return Path.Combine(Root, "Windows Agent"); }
        }

        /// <summary>
        /// A program of the binaries' folder under mono; its output lines go to Output.
        /// </summary>
        public Process Start(string program)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Agent, "bin", program) + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["TMPDIR"] = Path.Combine(Root, "tmp");
            foreach (KeyValuePair<string, string> variable in Variables)
                info.EnvironmentVariables[variable.Key] = variable.Value;
            Process process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { lock (Output) Output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            programs.Add(process);
            return process;
        }

        /// <summary>
        /// The host, once the server has the hello of its login.
        /// </summary>
        public void StartHost()
        {
            Host = Start("AgentHost.exe");
            Assert.True(ServerLinkTests.WaitFor(() => Received("XMPPMessage", "hello-") != null, 30), "no login: " + Output);
        }

        public bool Printed(string text)
        {
            lock (Output)
                return Output.ToString().Contains(text);
        }

        /// <summary>
        /// A message body for the server to push, whole before it is in push/.
        /// </summary>
        public void Push(int messageId, params string[] parameters)
        {
            Push(server, (++pushes).ToString("D3"), messageId, parameters);
        }

        /// <summary>
        /// A message body, name=value parameters, for the server in serverFolder to push as name.
        /// </summary>
        public static void Push(string serverFolder, string name, int messageId, params string[] parameters)
        {
            string file = Path.Combine(serverFolder, "push", name + ".xml");
            File.WriteAllText(file + ".tmp", "<request><messageid>" + messageId + "</messageid><parameters>"
                + string.Concat(parameters.Select(p => "<parameter><name>" + p.Split('=')[0] + "</name><value>" + p.Split('=')[1] + "</value></parameter>")) + "</parameters></request>");
            File.Move(file + ".tmp", file);
        }

        /// <summary>
        /// The first file the server received since this service was made, of that operation and
        /// matching the pattern.
        /// </summary>
        public string Received(string operation, string pattern)
        {
            return Directory.GetFiles(Path.Combine(server, "received"), operation + "_*.xml").OrderBy(f => f)
                .FirstOrDefault(f => !before.Contains(f) && Regex.IsMatch(File.ReadAllText(f), pattern));
        }

        /// <summary>
        /// The zip an ApplianceLogSubmit of that log type carried, entry name to text.
        /// </summary>
        public Dictionary<string, string> Log(string logType)
        {
            string submit = null;
            Assert.True(ServerLinkTests.WaitFor(() => (submit = Received("ApplianceLogSubmit", "<logType[^>]*>" + logType + "</logType>")) != null, 30), "no " + logType + " log");
            byte[] zip = Convert.FromBase64String(Regex.Match(File.ReadAllText(submit), "<contents[^>]*>([^<]*)</contents>").Groups[1].Value);
            using (ZipFile archive = ZipFile.Read(new MemoryStream(zip)))
                return archive.Entries.Where(e => !e.IsDirectory).ToDictionary(e => e.FileName, e => new StreamReader(e.OpenReader()).ReadToEnd());
        }

        public string AgentLog()
        {
            using (FileStream log = new FileStream(Path.Combine(Agent, "log", "agent.log"), FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(log).ReadToEnd();
        }

        public void Dispose()
        {
            foreach (Process process in programs.Where(p => !p.HasExited))
            {
                process.Kill();
                process.WaitForExit();
            }
            foreach (string file in Directory.GetFiles(Path.Combine(server, "push")))
                File.Delete(file);
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The XMPP push channel (004 xmpp/) as the agent service runs it (examples/AgentHost with no
    /// task), against the BOSH connection manager of the management server stand-in.
    /// </summary>
    [Collection("ServerLink")]
    public class AgentServiceTests
    {
        private readonly ManagementServerFixture server;

        public AgentServiceTests(ManagementServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void TheChannelLogsInBeatsAndAcksAndAPushedSessionIdIsTheOneTheNextSoapCallUses()
        {
            using (AgentService service = new AgentService(server.Folder))
            {
                service.StartHost();
                Assert.True(ServerLinkTests.WaitFor(() => service.Received("XMPPMessage", "Heart Beat") != null, 10));
                AgentStatus status;
                int sessionId = ServerProxy.Instance.SessionHello(ServerProxyType.ScanTask, out status);

                service.Push(4, "applianceid=101", "sessionid=" + sessionId);
                service.Push(6, "logtype=config");

                Assert.True(ServerLinkTests.WaitFor(() => service.Received("XMPPMessage", "<ack><sequencenumber>\\d+</sequencenumber><applianceid>101</applianceid></ack>") != null, 20));
                Assert.True(service.Log("logs").Count > 0);
                Assert.Matches("<sessionID[^>]*>" + sessionId + "</sessionID>", File.ReadAllText(service.Received("ApplianceLogSubmit", "<logType[^>]*>logs</logType>")));
            }
        }

        [Fact]
        public void AFileRetrievalUploadsTheAgentsLogAndConfigAndATypeNotOnThisMachineAnError()
        {
            using (AgentService service = new AgentService(server.Folder))
            {
                service.StartHost();
                service.Push(6, "logtype=all", "logtype=agent-MspBackup");

                Dictionary<string, string> logs = service.Log("logs");
                Assert.Contains(logs.Keys, name => name.EndsWith("Windows Agent/log/agent.log"));
                Assert.Contains("<ApplianceID>101</ApplianceID>", logs.Single(entry => entry.Key.EndsWith("Windows Agent/config/ApplianceConfig.xml")).Value);
                Assert.Contains("Unrecognized log type: MspBackup", service.Log("MspBackup")["retrieval_error.txt"]);
            }
        }

        [Fact]
        public void ACodeDropIsDownloadedUnpackedAndTriggeredAndTheAppliedOnesAreReportedAtStart()
        {
            using (AgentService service = new AgentService(server.Folder))
            {
                string id = "CD-" + Guid.NewGuid().ToString("N");
                // CodeDrop names the folder Config: on Linux not the config folder
                Directory.CreateDirectory(Path.Combine(service.Agent, "Config", "AppliedCodeDrops"));
                File.WriteAllText(Path.Combine(service.Agent, "Config", "AppliedCodeDrops", "Codedrop1.xml"), "<CodeDropStats><CodeDropID>" + id
                    + "</CodeDropID><CodeDropFileName>Codedrop1.zip</CodeDropFileName><FinalStatus>Success</FinalStatus><ApplyTime>2024-01-09 10:00:00</ApplyTime></CodeDropStats>");
                string name = id + ".zip";
                Directory.CreateDirectory(Path.Combine(server.Folder, "download"));
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry("fix.txt", id);
                    zip.Save(Path.Combine(server.Folder, "download", name));
                }
                string temp = Directory.CreateDirectory(Path.Combine(service.Agent, "Temp", "CodeDropTmp")).FullName;
                bool triggered = false;
                using (FileSystemWatcher watcher = new FileSystemWatcher(temp, "agent.codedrop"))
                {
                    watcher.Created += (sender, e) => triggered = true;
                    watcher.EnableRaisingEvents = true;

                    service.StartHost();
                    string submit = null;
                    Assert.True(ServerLinkTests.WaitFor(() => (submit = service.Received("AssetDiscoJobSubmit2", id)) != null, 20));
                    Assert.Contains("codedropresults", File.ReadAllText(submit));
                    service.Push(10, "downloadDir=" + name);

                    Assert.True(ServerLinkTests.WaitFor(() => triggered, 20));
                }
                Assert.Equal(id, File.ReadAllText(Path.Combine(temp, "fix.txt")));
            }
        }

        [Fact]
        public void AStoppedServerIsLoggedInToAgainOnceItIsBackAndShutdownEndsTheHost()
        {
            using (AgentService service = new AgentService(server.Folder))
            {
                service.StartHost();
                string firstLogin = service.Received("XMPPMessage", "hello-");
                server.Stop();
                try
                {
                    Assert.True(ServerLinkTests.WaitFor(() => service.AgentLog().Contains("not sent"), 20));
                }
                finally
                {
                    server.Start();
                }
                Assert.True(ServerLinkTests.WaitFor(() => service.Received("XMPPMessage", "hello-(?!" + Regex.Match(File.ReadAllText(firstLogin), "hello-(\\w+)").Groups[1].Value + ")") != null, 60));

                service.Push(3);
                Assert.True(service.Host.WaitForExit(20000));
                service.Host.WaitForExit();
                Assert.Equal(0, service.Host.ExitCode);
                Assert.True(service.Printed("XMPP shutdown: <request><messageid>3</messageid>"));
            }
            // The test process's own link, which the outage broke, is back for the other tests
            Assert.True(ServerLinkTests.WaitFor(() => StatusMachine.Instance.Status == AgentStatus.Normal, 40));
            Assert.True(ServerLinkTests.WaitFor(() => ServerProxy.Instance.GetConfig(new[] { "AgentCaching" }) != null, 10));
        }

        /// <summary>
        /// Only ncentral's messages are taken; a message from anyone else is dropped whole.
        /// </summary>
        [Fact]
        public void AMessageFromAnotherSenderThanTheServerIsNotHandled()
        {
            List<int> sessions = new List<int>();
            XMPPEvents events = new XMPPEvents(new AgentLog(LogManager.GetLogger(typeof(AgentServiceTests))));
            events.NewSessionIdReceived += (applianceId, sessionId) => sessions.Add(sessionId);
            string body = Convert.ToBase64String(Encoding.UTF8.GetBytes("<request><messageid>4</messageid><parameters><parameter><name>applianceid</name><value>101</value></parameter>"
                + "<parameter><name>sessionid</name><value>55</value></parameter></parameters></request>"));

            events.OnMessage("<body xmlns='http://jabber.org/protocol/httpbind'><message from='someone@localhost/x'><body>" + body + "</body></message></body>");
            Assert.Empty(sessions);
            events.OnMessage("<body xmlns='http://jabber.org/protocol/httpbind'><message from='ncentral@localhost/Smack'><body>" + body + "</body></message></body>");
            Assert.Equal(new[] { 55 }, sessions);
        }

        [Fact]
        public void TheLoginGivesTheReactiveHelperTheWebsocketProtocol()
        {
            using (AgentService service = new AgentService(server.Folder))
            {
                service.Start("BrabeTo.exe");
                Assert.True(ServerLinkTests.WaitFor(() => service.Printed("Reactive helper on"), 30));
                service.StartHost();
                Assert.True(ServerLinkTests.WaitFor(() => service.Printed("UpdateWebsocketProtocol dradaria.agent.ReactiveManagement.UpdateWebsocketProtocol ws"), 20));
            }
        }
    }
}

namespace Agent.Tests
{
    using System.Xml.Linq;
    using dradaria.agent.framework.PatchManagement.Managers;
    using dradaria.agent.framework.PatchManagement.Objects;

    /// <summary>
    /// Approved patches installed as the agent service installs them at start (examples/AgentHost
    /// with no task): Windows Update's through WUAInstaller.exe over an update catalog, a patch's
    /// own exe and a DISM package through stubs/RecordingProgram.
    /// </summary>
    [Collection("ServerLink")]
    public class PatchInstallHostTests
    {
        private readonly ManagementServerFixture server;

        public PatchInstallHostTests(ManagementServerFixture server)
        {
            this.server = server;
        }

        internal static string Update(string id, string rebootBehavior)
        {
            return "<Update Id='" + id + "' Date='2024-01-09T00:00:00Z' RebootBehavior='" + rebootBehavior + "'><Update Id='" + id + "-file'><Content Url='http://download/" + id + "' /></Update></Update>";
        }

        /// <summary>
        /// An install approval due now, of one file.
        /// </summary>
        internal static string Approval(string guid, string origin, string file)
        {
            return "<Metric><Guid>" + guid + "</Guid><IndexedFileInfo><IndexedFileInfo><Index>1</Index><DownloadUrl>http://download/" + guid + "</DownloadUrl><ArchivePath>" + file
                + "</ArchivePath></IndexedFileInfo></IndexedFileInfo><Type>utSoftware</Type><Origin>" + origin + "</Origin><Approval>Install</Approval><CurrentState>Now</CurrentState></Metric>";
        }

        /// <summary>
        /// Starts the host over two Windows Update patches of the catalog (m1 asks for a reboot), an
        /// exe patch and a cab package, all approved and due now; the approval file's path.
        /// </summary>
        private static string StartHost(AgentService service, bool immediate)
        {
            string files = Directory.CreateDirectory(Path.Combine(service.Root, "files")).FullName;
            File.WriteAllText(Path.Combine(files, "catalog.xml"), "<Catalog>" + Update("m1", "AlwaysRequiresReboot") + Update("m2", "NeverReboots") + "</Catalog>");
            foreach (string cab in new[] { "m1.cab", "m2.cab", "KB5005678.cab" })
                File.WriteAllText(Path.Combine(files, cab), "cab");
            PatchInstallerTests.Program(Path.Combine(service.Root, "Windows", "Sysnative", "dism.exe"));
            PatchInstallerTests.Program(Path.Combine(files, "tp1.exe"));
            string approvals = Path.Combine(Directory.CreateDirectory(Path.Combine(service.Agent, "PatchManagement")).FullName, "approvals.xml");
            File.WriteAllText(approvals, "<Approvals><ApprovalsList>" + Approval("m1", "WUA", Path.Combine(files, "m1.cab")) + Approval("m2", "WUA", Path.Combine(files, "m2.cab"))
                + Approval("tp1", "TPP", Path.Combine(files, "tp1.exe")) + Approval("kb5005678", "SecurityUpdates", Path.Combine(files, "KB5005678.cab")) + "</ApprovalsList></Approvals>");
            File.WriteAllText(Path.Combine(service.Agent, "config", "PatchConfig.xml"), "<PatchConfig><InstallSchedule>" + immediate.ToString().ToLower() + "</InstallSchedule></PatchConfig>");
            service.Variables["WUA_CATALOG"] = Path.Combine(files, "catalog.xml");
            service.Variables["windir"] = Path.Combine(service.Root, "Windows");
            // The approvals due are installed before the push channel logs in
            service.StartHost();
            return approvals;
        }

        private static IEnumerable<string> Installed(AgentService service)
        {
            return XDocument.Load(service.Variables["WUA_CATALOG"]).Root.Elements("Update").Where(u => (string)u.Attribute("Installed") == "1").Select(u => (string)u.Attribute("Id"));
        }

        [Fact]
        public void TheApprovalsDueAreInstalledAtStartWhenApprovedPatchesInstallAtOnce()
        {
            using (AgentService service = new AgentService(server.Folder))
            {
                string approvals = StartHost(service, true);

                string files = Path.Combine(service.Root, "files"), dism = Path.Combine(service.Root, "Windows", "Sysnative", "dism.exe");
                Assert.Equal(new[] { "m1", "m2" }, Installed(service));
                Assert.Equal(Path.Combine(files, "tp1.exe") + " /q /norestart", File.ReadAllText(Path.Combine(files, "tp1.exe.log")).Trim());
                Assert.Equal(dism + " /Online /Add-Package /PackagePath:" + Path.Combine(files, "KB5005678.cab") + " /quiet /norestart", File.ReadAllText(dism + ".log").Trim());
                Dictionary<string, XElement> written = XDocument.Load(approvals).Descendants("Metric").ToDictionary(m => (string)m.Element("Guid"));
                Assert.All(written.Values, m => Assert.Equal("Complete", (string)m.Element("CurrentState")));
                Assert.Equal("true", (string)written["m1"].Element("RebootRequired"));
            }
        }

        [Fact]
        public void NothingIsInstalledWhenApprovedPatchesWaitForTheInstallSchedule()
        {
            using (AgentService service = new AgentService(server.Folder))
            {
                string approvals = StartHost(service, false);

                Assert.Empty(Installed(service));
                Assert.False(File.Exists(Path.Combine(service.Root, "files", "tp1.exe.log")));
                Assert.All(XDocument.Load(approvals).Descendants("CurrentState"), state => Assert.Equal("Now", state.Value));
            }
        }
    }

    /// <summary>
    /// InstallMngr's install of the approvals due, as the host calls it, in this process.
    /// </summary>
    [Collection("ProcessEnvironment")]
    public class PatchInstallTests
    {
        [Fact]
        public void AMissingFileIsADownloadFailureAnUpdateTheCatalogLacksIsNoSuccessAndARebootIsKept()
        {
            using (new PatchMachine(PatchInstallHostTests.Update("m1", "AlwaysRequiresReboot"), "Running"))
            {
                string cab = Path.GetTempFileName();
                File.WriteAllText(Approvals.PatchApprovalFile, "<Approvals><ApprovalsList>" + PatchInstallHostTests.Approval("m1", "WUA", cab)
                    + PatchInstallHostTests.Approval("m9", "WUA", cab) + PatchInstallHostTests.Approval("x1", "TPP", cab + ".missing.exe") + "</ApprovalsList></Approvals>");
                InstallMngr.Instance.RebootRequired = false;
                try
                {
                    InstallMngr.Instance.InstallApprovalsDueNow();

                    List<Metric> written = ApprovalsMngr.Instance.CurrentApprovals().ApprovalsList;
                    Assert.Equal(new[] { Metric.State.Complete, Metric.State.OnSchedule, Metric.State.OnSchedule }, written.Select(m => m.CurrentState).ToArray());
                    Assert.Equal(new[] { null, null, "Download Failure" }, written.Select(m => m.Error));
                    Assert.True(InstallMngr.Instance.RebootRequired);
                }
                finally
                {
                    InstallMngr.Instance.RebootRequired = false;
                    File.Delete(cab);
                }
            }
        }
    }
}

namespace Agent.Tests
{
    using System.Diagnostics;
    using System.Threading;
    using System.Xml.Serialization;
    using dradaria.agent.framework.cache;
    using dradaria.agent.framework.Communication.APC.ClientSide;
    using dradaria.agent.framework.Communication.DataStructures;

    /// <summary>
    /// A probe (AgentHost as its service, ProbeFixture.StartProbe) with the installer caches of 004
    /// cache/, as appliance 201 logged in to the ServerLink stand-in, which names the agent to cache
    /// in its AgentCaching setting (config.xml), serves the files from its folder and pushes the
    /// messages put in push/.
    /// </summary>
    internal sealed class CacheProbe : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "CacheProbe-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = ProbeFixture.FreePort();
        public readonly string Server;
        private Process process;
        private int pushes;

        public CacheProbe(string serverFolder)
        {
            Server = serverFolder;
        }

        public void Start(string settings = "")
        {
            File.AppendAllText(Path.Combine(Server, "xmpp-users.txt"), "201 cache secret\n");
            Directory.CreateDirectory(Path.Combine(Server, "push"));
            int port = ServerConfig.Instance.Port;
            ManualResetEvent started = new ManualResetEvent(false);
            process = ProbeFixture.StartProbe(Folder, "201", Port, settings + "<IsManaged>true</IsManaged><PasswordEncrypt>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("cache secret")) + "</PasswordEncrypt>"
                + "<DirectBoshUrlScheme1>http</DirectBoshUrlScheme1><DirectBoshPort1>" + port + "</DirectBoshPort1><DirectBoshUrlScheme2>http</DirectBoshUrlScheme2><DirectBoshPort2>" + port + "</DirectBoshPort2>", started);
            Assert.True(started.WaitOne(60000), "the probe did not start");
        }

        /// <summary>
        /// A file of random bytes at path under the server's folder.
        /// </summary>
        public string ServerFile(string path, int size = 1000)
        {
            string file = Path.Combine(Server, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            byte[] bytes = new byte[size];
            new Random().NextBytes(bytes);
            File.WriteAllBytes(file, bytes);
            return file;
        }

        /// <summary>
        /// An agent installer of that version that the server serves, described as the server names it.
        /// </summary>
        public FileDescription Serve(string version)
        {
            string file = ServerFile(Path.Combine("download", "agent", version, Utility.GetAgentInstallerName()));
            return new FileDescription(Utility.GetAgentInstallerName()) { Version = version, DownloadUri = "download/agent/" + version, Size = 1000, Checksum = SHA1Helper.ComputeFileChecksum(file, null) };
        }

        public static T_Config Setting(string key, object value)
        {
            return new T_Config { Key1 = key, Values = new[] { value.ToString() } };
        }

        /// <summary>
        /// The server's AgentCaching setting: the agent fd describes, and more.
        /// </summary>
        public void Name(FileDescription fd, params T_Config[] more)
        {
            T_Config[] agent = { Setting("Version", fd.Version), Setting("DownloadURI", fd.DownloadUri), Setting("SHA1Digest", fd.Checksum), Setting("Filename", fd.ResourcePath), Setting("Filesize", fd.Size), Setting("VerifySizeAndChecksum", true) };
            using (FileStream file = File.Create(Path.Combine(Server, "config.xml")))
                new XmlSerializer(typeof(T_Config[])).Serialize(file, new[] { new T_Config { Key1 = "AgentCaching", ComplexValues = agent.Concat(more).ToArray() } });
        }

        public void PushVersion(string version)
        {
            AgentService.Push(Server, "cache" + (++pushes).ToString("D3"), 1, "Installation: Deployment Product Version=" + version);
        }

        /// <summary>
        /// The probe's QuavoTia cache folder of that version.
        /// </summary>
        public string Cache(string version)
        {
            return Path.Combine(Folder, "Repository", "quavotia", version);
        }

        public static bool Same(string file, string copy)
        {
            return File.Exists(copy) && File.ReadAllBytes(file).SequenceEqual(File.ReadAllBytes(copy));
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            File.Delete(Path.Combine(Server, "config.xml"));
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The agent installers a probe keeps for its site (QuavoTiaCache, NAPreInstallerCache,
    /// AgentAssetImageCache) against the ServerLink stand-in.
    /// </summary>
    [Collection("ServerLink")]
    public class InstallerCacheTests
    {
        private readonly ManagementServerFixture server;

        public InstallerCacheTests(ManagementServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void TheProbeCachesTheAgentTheServerNamesOrAnAgentAsksForFollowsPushedVersionsAndKeepsTheSixNewest()
        {
            using (CacheProbe probe = new CacheProbe(server.Folder))
            {
                FileDescription first = probe.Serve("1.0.0.1");
                probe.Name(first);
                probe.Start();
                string share = Path.Combine(probe.Folder, "NAShare", Utility.GetAgentInstallerName());
                Assert.True(ServerLinkTests.WaitFor(() => first.IsFileValid(Path.Combine(probe.Cache("1.0.0.1"), first.ResourcePath)) && first.IsFileValid(share), 30));

                // An agent asks for a version the server does not name: the probe fetches it meanwhile
                FileDescription asked = probe.Serve("1.0.0.2");
                var handle = AppDomainFactory.LoadInNewDomain(Utility.GetDllPath(typeof(ProbeRepositoryClientCalls)), typeof(ProbeRepositoryClientCalls).FullName);
                try
                {
                    handle.Execute("AllowBranovikChannel", probe.Port, 10000, "201");
                    Func<RepositoryResourceDownloadInfo> ask = () => handle.Execute<RepositoryResourceDownloadInfo>("GetQuavoTiaResourceDownloadInfo", "127.0.0.1", probe.Port, APCRemotingChannel.Instance.ContractName, asked, 0, 400);
                    Assert.Equal(DownloadStatus.Queued, ask().Status);
                    RepositoryResourceDownloadInfo info = default(RepositoryResourceDownloadInfo);
                    Assert.True(ServerLinkTests.WaitFor(() => (info = ask()).Status == DownloadStatus.Completed, 30));
                    Assert.Equal(File.ReadAllBytes(Path.Combine(server.Folder, "download", "agent", "1.0.0.2", asked.ResourcePath)).Take(400), info.Block);
                }
                finally
                {
                    handle.Unload();
                }

                // The server names a new version and pushes it: 1.0.0.10 is the newest
                string[] versions = { "1.0.0.3", "1.0.0.4", "1.0.0.5", "1.0.0.6", "1.0.0.7", "1.0.0.10" };
                foreach (string version in versions)
                {
                    FileDescription fd = probe.Serve(version);
                    probe.Name(fd);
                    probe.PushVersion(version);
                    Assert.True(ServerLinkTests.WaitFor(() => fd.IsFileValid(Path.Combine(probe.Cache(version), fd.ResourcePath)), 30), version + " not cached");
                }
                Assert.True(ServerLinkTests.WaitFor(() => Directory.GetDirectories(Path.Combine(probe.Folder, "Repository", "quavotia")).Select(Path.GetFileName).OrderBy(v => v).SequenceEqual(versions.OrderBy(v => v)), 10));
                Assert.True(CacheProbe.Same(Path.Combine(probe.Cache("1.0.0.10"), first.ResourcePath), share));
                Assert.Contains("<serverVersion><![CDATA[1.0.0.10]]>", File.ReadAllText(Path.Combine(probe.Folder, "config", "ProbeRepositoryConfig.xml")));
            }
        }

        /// <summary>
        /// Their timers first run a minute after the probe's start.
        /// </summary>
        [Fact]
        public void TheProbePullsThePreInstallerAndTheAssetImagesTheServerLists()
        {
            using (CacheProbe probe = new CacheProbe(server.Folder))
            {
                string preInstaller = probe.ServerFile(Path.Combine("download", "pre", "NAPreInstaller.exe"), 5000);
                string images = Path.Combine("download", "3.0.0.1", "winnt", "N-central", "Images", "3.0.0.1");
                string imageA = probe.ServerFile(Path.Combine(images, "img", "a.png")), imageB = probe.ServerFile(Path.Combine(images, "b.png"));
                File.WriteAllText(Path.Combine(server.Folder, images, "agentAssetImageMap.txt"), "meta:assetlistverison:1\nimg/a.png:00:11\nb.png:22:33\n");
                File.WriteAllText(Path.Combine(server.Folder, images, "agentAssetImageMap.cat"), "catalog");
                probe.Name(probe.Serve("3.0.0.1"), CacheProbe.Setting("NAPreInstallerVersion", "3.1"), CacheProbe.Setting("NAPreInstallerDownloadURI", "download/pre/"),
                    CacheProbe.Setting("NAPreInstallerFilename", "NAPreInstaller.exe"), CacheProbe.Setting("NAPreInstallerFilesize", 5000), CacheProbe.Setting("NAPreInstallerSHA1", SHA1Helper.ComputeFileChecksum(preInstaller, null)));
                probe.Start("<UseProbeCache>true</UseProbeCache>");

                string cache = probe.Cache("3.0.0.1");
                Assert.True(ServerLinkTests.WaitFor(() => CacheProbe.Same(preInstaller, Path.Combine(probe.Cache("3.1"), "NAPreInstaller.exe"))
                    && CacheProbe.Same(imageA, Path.Combine(cache, "img", "a.png")) && CacheProbe.Same(imageB, Path.Combine(cache, "b.png")), 100));
                Assert.False(File.Exists(Path.Combine(cache, "meta")));
            }
        }
    }

    [Collection("StatePriority")]
    public class ProbeShareTests
    {
        [Fact]
        public void TheRecordedAgentIsLinkedIntoTheShareInPlaceOfAStaleCopyAndAFileOfAnotherChecksumIsNoValidAgent()
        {
            string version = "7.7.7." + new Random().Next(1000);
            string cached = Utility.GetCachedAgentInstallerPath(version);
            string share = Path.Combine(Utility.GetProbeShareFolder(), Utility.GetAgentInstallerName());
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            Directory.CreateDirectory(Utility.GetProbeShareFolder());
            File.WriteAllText(cached, "agent " + version);
            File.WriteAllText(share, "stale agent");
            NAPreInstallerChanges changes = new NAPreInstallerChanges(new AgentLog(LogManager.GetLogger(typeof(ProbeShareTests))));
            try
            {
                changes.UpdateCachedAgentData(version);
                Assert.Equal(cached, ProbeRepositoryConfig.Instance.LatestAgentInstallerPath);
                Assert.True(changes.IsValidAgent(cached));
                Assert.False(changes.IsValidAgent(share));

                Assert.True(changes.VerifyAndFixNAShareAgent());
                Assert.Equal("agent " + version, File.ReadAllText(share));
                // A link: what the cache's file gets, the share's has
                File.AppendAllText(cached, "!");
                Assert.Equal("agent " + version + "!", File.ReadAllText(share));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(cached), true);
                Directory.Delete(Utility.GetProbeShareFolder(), true);
            }
        }
    }
}
