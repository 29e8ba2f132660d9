using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using dradaria.agent.framework;
using dradaria.agent.framework.PatchManagement.Installers.WUAInstallerWrapper;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;
using log4net;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// 008: WUAInstaller.exe run under Mono as WUAInstallerWrapper runs it: parameters file in,
    /// result file out, over an update catalog written here.
    /// </summary>
    public class WUAInstallerTests
    {
        [Theory]
        [InlineData("AlwaysRequiresReboot", true)]
        [InlineData("NeverReboots", false)]
        public void InstallsTheApprovedUpdatesFromTheirArchivesAndReportsEach(string rebootBehavior, bool rebootRequired)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var archive = Path.Combine(folder, "update.cab");
            File.WriteAllText(archive, "cab");
            var catalog = Path.Combine(folder, "catalog.xml");
            File.WriteAllText(catalog, string.Format(@"<Catalog>
  <Update Id='a' Date='2024-01-09T00:00:00Z' RebootBehavior='{0}'><Update Id='a1'><Content Url='http://download/a' /></Update></Update>
  <Update Id='b' Date='2024-01-09T00:00:00Z'><Update Id='b1'><Content Url='http://download/b' /></Update></Update>
  <Update Id='c' Date='2024-01-09T00:00:00Z' InstallResult='Failed' HResult='0x8024600B'><Update Id='c1'><Content Url='http://download/c' /></Update></Update>
</Catalog>", rebootBehavior));
            var log = new AgentLog(LogManager.GetLogger(typeof(WUAInstallerTests)));
            Directory.CreateDirectory(Utility.GetPatchManagementFolder());
            var parameters = new WUAInstallerParametersProvider(log);
            parameters.Save(new WUAInstallerParameters
            {
                Approvals = new[] { "a", "b", "c" }.Select(id => new Metric(id)
                {
                    Type = "utSoftware",
                    IndexedFileInfo = { new IndexedFileInfo(1) { DownloadUrl = "http://download/" + id, ArchivePath = archive } }
                }).ToList()
            });
            var results = new WUAInstallerResultProvider(log);
            results.Delete();

            WUAScannerTests.RunUnderMono("WUAInstaller.exe", "\"" + parameters.FilePath + "\"", catalog);

            var approvals = results.Load().Approvals;
            var installed = XDocument.Load(catalog).Root.Elements("Update").Where(u => (string)u.Attribute("Installed") == "1");
            Directory.Delete(folder, true);
            Assert.Equal(new[] { "a", "b" }, installed.Select(u => (string)u.Attribute("Id")));
            Assert.Equal(new[] { null, null, "Failed to install. 0x8024600B WU_E_DM_CONTENTCHANGED A download must be restarted because the update content changed in a new revision." },
                approvals.Select(a => a.Error));
            Assert.Equal(new[] { false, false, true }, approvals.Select(a => a.RecacheFiles));
            Assert.Equal(new[] { Metric.State.Complete, Metric.State.Complete, Metric.State.None }, approvals.Select(a => a.CurrentState).ToArray());
            Assert.All(approvals, a => Assert.Equal(rebootRequired, a.RebootRequired));
        }
    }
}
