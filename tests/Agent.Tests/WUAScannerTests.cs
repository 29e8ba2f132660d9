using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using dradaria.agent.framework;
using dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper;
using dradaria.agent.framework.util;
using log4net;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// 009: WUAScanner.exe run under Mono from the binaries folder, as the agent runs it, over an
    /// update catalog written here; the agent reads its result file.
    /// </summary>
    public class WUAScannerTests
    {
        /// <summary>
        /// Runs a program of the binaries folder with WUA_CATALOG set.
        /// </summary>
        internal static void RunUnderMono(string program, string argument, string catalog)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Utility.GetBinFolder(), program) + "\" " + argument) { UseShellExecute = false };
            start.EnvironmentVariables["WUA_CATALOG"] = catalog;
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
            }
        }

        private static WUAScannerResult Scan(string catalog)
        {
            Directory.CreateDirectory(Utility.GetPatchManagementFolder());
            var results = new WUAScannerResultProvider(new AgentLog(LogManager.GetLogger(typeof(WUAScannerTests))));
            results.DeleteResult();
            var parameters = new WUAScannerParameters { SearchCriteria = "IsInstalled=0" };
            RunUnderMono("WUAScanner.exe", WUAScannerParametersProvider.SerializeToBase64(parameters), catalog);
            return results.DeserializeResultFromFile();
        }

        [Fact]
        public void ListsTheMissingUpdatesWithTheirMetadataAndFiles()
        {
            var catalog = Path.GetTempFileName();
            File.WriteAllText(catalog, @"<Catalog>
  <Update Id='m1' Title='Security Update' Date='2024-01-09T00:00:00Z'>
    <KB>5001234</KB>
    <Category Id='0fa1201d-4330-4fa8-8ae9-b877473b6441' Name='Security Updates' Type='UpdateClassification' />
    <Update Id='m1-file'><Content Url='http://download/m1.cab' /></Update>
  </Update>
  <Update Id='i1' Title='Installed Update' Date='2023-12-12T00:00:00Z' Installed='1' />
  <Update Id='m2' Title='Driver' Type='Driver' Date='2023-11-14T00:00:00Z'><Content Url='http://download/m2.cab' /></Update>
</Catalog>");

            var result = Scan(catalog);
            File.Delete(catalog);

            Assert.Null(result.Error);
            Assert.Equal(new[] { "m1", "m2" }, result.Metadata.Select(m => m.Guid));
            var m1 = result.Metadata[0];
            Assert.Equal(new[] { "5001234", "Security Updates", "utSoftware", "http://download/m1.cab" },
                new[] { m1.Kbid, m1.Classification, m1.Type, m1.IndexedFileInfo.Single().DownloadUrl });
            Assert.Equal("utDriver", result.Metadata[1].Type);
        }

        [Fact]
        public void ReportsTheErrorWithAnEmptyListWhenTheCatalogCannotBeRead()
        {
            var catalog = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

            var result = Scan(catalog);

            Assert.Empty(result.Metadata);
            Assert.Contains(catalog, result.Error);
        }
    }
}
