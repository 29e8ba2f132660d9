/*
 * Runs one Windows Update Agent scan as a console process: it takes parameters from the command
 * line or uses defaults, runs WUASearcher, and serializes the result through
 * WUAScannerResultProvider. A search that throws still produces a result file, carrying the
 * exception message and no patches, while a parameter parse failure exits before any result is
 * written.
 */
using System;
using System.Linq;
using dradaria.agent.framework;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper;

namespace WUAScanner
{
  class Program
  {
    private static readonly IAgentLog _logger = new AgentLog(log4net.LogManager.GetLogger("WUAScanner"), true);

    static void Main()
    {
      WUAScannerParameters parameters;
      var arrs = Environment.GetCommandLineArgs();
      // GetCommandLineArgs puts the executable path at index 0, so exactly two entries means one
      // user argument; with no user argument or with two or more, defaults are used.
      if (!arrs.Any() || arrs.Length != 2)
      {
        _logger.Debug("Running WUAScanner with default parameters");
        parameters = new WUAScannerParameters();
      }
      else
      {
        _logger.DebugFormat("Running WUAScanner, parameters: {0}", string.Join(",", arrs));
        try
        {
          // The single argument is Base64 text that is deserialized into the parameters; any
          // failure is fatal and returns before a result file exists.
          parameters = WUAScannerParametersProvider.DeserializeFromBase64(arrs[1]);
        }
        catch (Exception ex)
        {
          _logger.FatalFormat("Couldn't parse input parameters. Exit application. {0}", ex.ToString());
          return;
        }
      }
      Console.WriteLine(@"WUAScanner => Start");
      _logger.TraceFormat("WUAScanner => Start with parameters:");
      _logger.TraceFormat("              SearchTimeoutInMinutes={0}", parameters.SearchTimeoutInMinutes);
      _logger.TraceFormat("              SearchCriteria={0}", parameters.SearchCriteria);
      _logger.TraceFormat("              IsPmDisabled={0}", parameters.IsPmDisabled);
      _logger.TraceFormat("              OnlyUseWsus={0}", parameters.OnlyUseWsus);
      _logger.TraceFormat("              IgnoreHistory={0}", parameters.IgnoreHistory);
      _logger.TraceFormat("              IncludePotentiallySupersededUpdates={0}", parameters.IncludePotentiallySupersededUpdates);
      _logger.TraceFormat("              IncludeFileInfo={0}", parameters.IncludeFileInfo);

      WUAScannerResult scanResult;
      try
      {
        var wuaSearcher = new WUASearcher(_logger, parameters);
        Console.WriteLine(@"search...");
        scanResult = wuaSearcher.SearchUpdates();
        Console.WriteLine(@"search finished");
      }
      catch (Exception ex)
      {
        // Only the message text is checked for this code, so the hint is printed whenever the
        // message contains it; any other exception is printed in full.
        if (ex.Message.Contains("8024002E"))
        {
          Console.WriteLine(@"0x8024002E: Windows Update access might be disabled. Check registry settings [HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate]");
        }
        else
        {
          Console.WriteLine(ex);
        }

        // A failed search becomes a result with an empty metadata list and the exception message
        // as Error, so the serialization below still runs.
        scanResult = new WUAScannerResult {Metadata = Enumerable.Empty<PatchMetadata>().ToList(), Error = ex.Message };
      }

      new WUAScannerResultProvider(_logger).SerializeResultToFile(scanResult);
      _logger.TraceFormat("WUAScanner => End");
      Console.WriteLine(@"WUAScanner => End");
    }
  }
}
