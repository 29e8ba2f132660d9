using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Globalization;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Installers
{
	/// <summary>
	/// DismInstaller ('dism.exe' tool) is using to install/uninstall patches (hotfixes, QFEs, etc). 
	/// It exists in most of operating systems (except Vista) by default.
	/// </summary>
	internal class DismInstaller : InstallerBase
	{

		#region Attributes

		private string _dismPackageList;

		/// <summary>
		/// Successful exit code for 'dism.exe' installer binary
		/// </summary>
		private readonly ICollection<int> _successtExitCodes = new List<int> { 0 };

		/// <summary>
		/// Exit codes of of installer for which reboot is required
		/// </summary>
		private readonly ICollection<int> _rebootExitCodes = new List<int> { 3010, 0x240005 }; //3010 = Success, restart required; 0x240005 = Success, restart required by CBS

		/// <summary>
		/// Package/patch is already installed
		/// </summary>
		private readonly ICollection<int> _alreadyInstalledExitCodes = new List<int> { 0x240006 };

		/// <summary>
		/// Package/patch is already uninstalled
		/// </summary>
		private readonly ICollection<int> _alreadyUninstallaledExitCodes = new List<int> { 0x240007 };

		#endregion Attributes

		#region Constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public DismInstaller(IAgentLog logger)
			: base(logger, "DismInstaller")
		{
		}

		#endregion Constructor

		#region Public methods

		/// <summary>
		/// Completion means no error was recorded: the state becomes Complete then, and OnSchedule
		/// otherwise, so a timeout or unknown exit code is retried later.
		/// </summary>
		public void Uninstall(Metric metric, out bool rebootRequired)
		{
			if (metric == null)
			{
				throw new ArgumentNullException("metric");
			}

			rebootRequired = false;
			metric.Error = string.Empty;

			ProcessStartInfo psi = GetUninstallProcessStartInfo(metric);
			// A KB that DISM does not list is reported as a warning but marked Complete, so it is
			// not rescheduled.
			if (psi == null)
			{
				metric.Error = "Warn: uninstall package wasn't found";
				metric.CurrentState = Metric.State.Complete;
				return;
			}

			_logger.TraceFormat("DismInstaller => Starting uninstallation of patch [{0}] {1}", metric.Guid, metric.Title);
			Process process = Process.Start(psi);

			if (process == null)
			{
				_logger.Error("Couldn't start process, null is returned.");
				metric.Error = "Couldn't start uninstallation process";
				metric.CurrentState = Metric.State.OnSchedule;
				return;
			}

			// The timeout is in minutes; e.g. 30 becomes 1,800,000 ms for WaitForExit.
			var timeout = GetInstallTimeout();
			//WaitForExit expects a time in milli seconds, while installTimoutMinutes is in minutes
			if (process.WaitForExit(timeout * 60 * 1000))
			{
				_logger.DebugFormat("DismInstaller => Uninstallation finished with exit code '{0}'.", process.ExitCode);
				ProcessUninstallationResult(metric, process.ExitCode, out rebootRequired);
			}
			else
			{
				// The process is left running after a timeout; only the handle is closed below.
				metric.Error = "Failed to uninstall after timeout";
				_logger.ErrorFormat("DismInstaller => Patch [{0}] failed to uninstall after timeout.", metric.Guid);
			}

			try
			{
				process.Close();
				process.Dispose();
			}
			catch (Exception e)
			{
				_logger.Warn("Error during diposing 'process'.", e);
			}

			//sleep 30 seconds to make sure the event log message is synced
			Thread.Sleep(30 * 1000);

			// The event text is only logged; it does not affect the state set below.
			string eventLogMessage = ReadEventLogMessage(metric);
			if (String.IsNullOrEmpty(metric.Error))
				metric.CurrentState = Metric.State.Complete;
			else
				metric.CurrentState = Metric.State.OnSchedule;

			_logger.Trace(String.Format("DismInstaller => Uninstallation finished: Guid[{0}] Status[{1}] Reboot[{2}] EventLogMessage[{3}] Recache[{4}] InstallError[{5}]",
				metric.Guid, metric.CurrentState, rebootRequired, eventLogMessage, metric.RecacheFiles, metric.Error));
		}
		#endregion Public methods

		#region Protected methods

		/// <summary>
		/// Install file using the DISM tool (dism.exe)
		/// </summary>
		/// <param name="filePath">Absolute path to the file</param>
		/// <returns>ProcessStartInfo with filled expected attributes for process launching</returns>
		protected override ProcessStartInfo GetInstallProcessStartInfo(string filePath)
		{
			string systemPath;
			if (Environment.Is64BitOperatingSystem)
			{
				// A 32-bit process on 64-bit Windows would be redirected from System32 to
				// SysWOW64; Sysnative reaches the native 64-bit dism.exe.
				systemPath = Path.Combine(util.Utility.GetWindowsDirectory(), "Sysnative");
			}
			else
			{
				systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
			}

			var processStartInfo = new
			ProcessStartInfo
			{
				FileName = Path.Combine(systemPath, "dism.exe"),
				Arguments = String.Format("/Online /Add-Package /PackagePath:\"{0}\" /quiet /norestart", filePath),
				CreateNoWindow = true,
				UseShellExecute = false
			};

			return processStartInfo;
		}

		/// <summary>
		/// Process exit code of installer
		/// </summary>
		/// <param name="metric">Metric object</param>
		/// <param name="exitCode">Exit code</param>
		/// <param name="rebootRequired">Reboot required flag</param>
		protected override void ProcessInstallationResult(Metric metric, int exitCode, out bool rebootRequired)
		{
			//Reboot Required
			rebootRequired = false;
			/*
			 * 3010 = Success, restart required
			 * 0x240005 = Success, restart required by CBS
			 */
			if (_rebootExitCodes.Contains(exitCode))
			{
				// Reboot codes are checked first, so they are never examined as recache or failure
				// codes.
				rebootRequired = true;
			}
			else if (ErrorRequiresRecache(exitCode))
			{
				metric.RecacheFiles = true;
				metric.Error = "Recache files required";
			}
			/*
			 * Other successful exit code
			 * 0x240006 = Package/patch is already installed; no further action is required
			 */
			else if (!_successtExitCodes.Contains(exitCode) && !_alreadyInstalledExitCodes.Contains(exitCode))
			{
				// Plain success and "already installed" leave Error empty, which callers read as
				// success.
				metric.Error = string.Format("Installation finished with unsupported exit code [{0}].", exitCode);
				_logger.WarnFormat("DismInstaller => Installation finished with unsupported exit code [{0}] for patch [{1}] {2}.", exitCode, metric.Guid, metric.Title);
			}
		}

		private string ConvertToHex(int exitCode)
		{
			// Negative HRESULTs format as their two's-complement value, e.g. -2145124303 gives
			// "80240031", so the keys below can be written in their usual hex form.
			string buffer = exitCode.ToString("X").ToUpper(); //turn 190 to an uppercase hexadecimal string "BE"
			return "0x" + buffer;
		}

		private bool ErrorRequiresRecache(int exitCode)
		{
			//purpose of list DISM error codes obtained from here : https://msdn.microsoft.com/en-us/library/windows/hardware/dn898471%28v=vs.85%29.aspx
			//there is also good documentation for common error codes here: https://msdn.microsoft.com/en-us/library/windows/desktop/ms682019(v=vs.85).aspx?f=255&MSPPError=-2147217396

			string buffer = ConvertToHex(exitCode);

			var recacheErrors = new Hashtable();
			recacheErrors["0xF0803"] = "CBS_E_INVALID_PARAMETER invalid method argument";
			recacheErrors["0xF0804"] = "CBS_E_OPEN_FAILED the update could not be found or could not be opened";
			recacheErrors["0xF0808"] = "CBS_E_IMAGE_NOT_ACCESSIBLE the image location specified could not be accessed";
			recacheErrors["0xF081F"] = "CBS_E_SOURCE_MISSING source for package or file not found, ResolveSource() unsuccessful";


			recacheErrors["0x80240031"] = "WU_E_INVALID_FILE The file is in the wrong format.";
			recacheErrors["0x80240034"] = "WU_E_DOWNLOAD_FAILED Update failed to download.";
			recacheErrors["0x80246002"] = "WU_E_DM_INCORRECTFILEHASH A download manager operation could not be completed because the file digest was not recognized";
			recacheErrors["0x80246003"] = "WU_E_DM_UNKNOWNALGORITHM A download manager operation could not be completed because the file metadata requested an unrecognized hash algorithm.";
			recacheErrors["0x80246005"] = "WU_E_DM_NONETWORK A download manager operation could not be completed because the network connection was unavailable.";
			recacheErrors["0x80246007"] = "WU_E_DM_NOTDOWNLOADED The update has not been downloaded.";
			recacheErrors["0x8024600A"] = "WU_E_DM_DOWNLOADLOCATIONCHANGED A download must be restarted because the location of the source of the download has changed.";
			recacheErrors["0x8024600B"] = "WU_E_DM_CONTENTCHANGED A download must be restarted because the update content changed in a new revision.";


			// Keys are uppercase hex with a "0x" prefix and no leading zeros, matching
			// ConvertToHex output exactly; e.g. exit code 985091 gives "0xF0803".
			if (recacheErrors.ContainsKey(buffer))
			{
				_logger.WarnFormat("DismInstaller => recache file required [{0}]", recacheErrors[buffer]);
				return true;
			}

			return false;
		}

		private void InitializeDismPackagesList()
		{
			string systemPath;
			if (Environment.Is64BitOperatingSystem)
			{
				systemPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative");
			}
			else
			{
				systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
			}

			var processStartInfo = new ProcessStartInfo
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				FileName = Path.Combine(systemPath, "dism.exe"),
				Arguments = "/Online /Get-Packages /Format:Table",
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};

			_logger.Debug("    Get package list");
			try
			{
				// Both streams are read to the end before waiting so a full output pipe cannot
				// stall dism; reading stdout fully first can still block if stderr fills.
				var process = Process.Start(processStartInfo);
				var output = process.StandardOutput.ReadToEnd();
				var errorOutput = process.StandardError.ReadToEnd();
				// The wait is 180 seconds; the returned value is true when the process exited, so
				// false means a timeout and the list stays null.
				var hasExited = process.WaitForExit(180000);
				if (!hasExited)
				{
					_logger.ErrorFormat("Gathering DISM package list - process timeouted. Std output: {0}, error output: {1}", output, errorOutput);
					return;
				}
				// The list is cached for the lifetime of this instance, so packages installed
				// later are not seen by FindPackageName.
				_dismPackageList = output;
				process.Close();
			}
			catch (Exception e)
			{
				_logger.Error("InitializeDismPackagesList => unexpected error.", e);
			}
		}

		private string FindPackageName(Metric metric)
		{
			if (String.IsNullOrEmpty(metric.Kbid))
				return null;

			if (this._dismPackageList == null)
				this.InitializeDismPackagesList();

			// An empty result is cached as empty, so later calls return null without rerunning
			// dism.
			if (String.IsNullOrEmpty(_dismPackageList))
			{
				this._logger.Warn("FindPackageName: DISM package list is empty");
				return null;
			}

			var allPackagesInfo = this._dismPackageList.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string packageInfo in allPackagesInfo)
			{
				// With /Format:Table the package identity is the first pipe-separated column.
				var packageName = packageInfo.Split('|')[0].Trim();
				// The first identity containing the KB number, not adjoined by other digits, wins.
				if (ContainsWholeNumber(packageName, metric.Kbid))
				{
					this._logger.DebugFormat("    Found package [{0}] for KB:{1}", packageName, metric.Kbid);
					return packageName;
				}
			}
			return null;
		}

		private static bool ContainsWholeNumber(string text, string number)
		{
			int index = text.IndexOf(number, StringComparison.Ordinal);
			while (index >= 0)
			{
				int end = index + number.Length;
				bool startOk = index == 0 || !char.IsDigit(text[index - 1]) || !char.IsDigit(number[0]);
				bool endOk = end >= text.Length || !char.IsDigit(text[end]) || !char.IsDigit(number[number.Length - 1]);
				if (startOk && endOk)
					return true;
				index = text.IndexOf(number, index + 1, StringComparison.Ordinal);
			}
			return false;
		}

		private ProcessStartInfo GetUninstallProcessStartInfo(Metric metric)
		{
			string packageName = FindPackageName(metric);
			if (string.IsNullOrEmpty(packageName))
			{
				_logger.WarnFormat("Package name for KB{0} ({1}) wasn't found by DISM tool.", metric.Kbid, metric.Guid);
				return null;
			}

			string systemPath;
			if (Environment.Is64BitOperatingSystem)
			{
				systemPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative");
			}
			else
			{
				systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
			}

			var processStartInfo = new
			ProcessStartInfo
			{
				FileName = Path.Combine(systemPath, "dism.exe"),
				Arguments = String.Format("/Online /Remove-Package /PackageName:{0} /quiet /norestart", packageName),
				CreateNoWindow = true,
				UseShellExecute = false

			};

			return processStartInfo;
		}

		private string ReadEventLogMessage(Metric metric)
		{
			/*Microsoft-Windows-Servicing	is the corresponding value for Provider of Event Viewer;	Error, Installation Media is missing.
			The payload file could not be opened. Error = 0x80070003. Error: 0x80070003	5	   3	2	3	3	3	3	 * 
			Microsoft-Windows-Servicing	is the corresponding value for Provider of Event Viewer;	Warning, Exit code of update operation: 0x80070001. Error: 0x00040209	5	   4	2	3	3	3	3
			*/

			this._logger.Debug("ReadEventLogMessage");

			try
			{

				// Newest records come first, so the search starts from the most recent Setup
				// events.
				EventLogQuery query = new EventLogQuery("SetUp", PathType.LogName) { ReverseDirection = true };

				EventLogReader eventReader = new EventLogReader(query);
				var currentCulture = Thread.CurrentThread.CurrentCulture;
				// The culture is switched so FormatDescription renders in English; it is restored
				// only on the success path, not when an exception is thrown.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				var counter = 5;
				var result = string.Empty;

				for (EventRecord eventInstance = eventReader.ReadEvent();
					 null != eventInstance;
					 eventInstance = eventReader.ReadEvent())
				{
					// Every record counts toward the limit of five, whether or not it comes from
					// the servicing provider.
					counter--;
					if (string.CompareOrdinal(eventInstance.ProviderName, "Microsoft-Windows-Servicing") == 0)
					{
						result = eventInstance.FormatDescription();
						// A null Kbid makes Contains throw; the catch turns that into an empty
						// string.
						if (result != null && result.Contains(metric.Kbid))
							break;
					}
					if (counter == 0)
					{
						//Unable to find the appropriate event log record within the 5 records. We will just 
						//return an empty string to signal that.
						result = string.Empty;
						break;
					}
				}

				Thread.CurrentThread.CurrentCulture = currentCulture;
				return result;
			}
			catch (Exception e)
			{
				this._logger.ErrorFormat("Reading last EventLog message failed. Provider: {0}, KB{1}. {2}", "Microsoft-Windows-Servicing", metric.Kbid, e.ToString());
				return string.Empty;
			}
		}

		private void ProcessUninstallationResult(Metric metric, int exitCode, out bool rebootRequired)
		{
			//Reboot Required
			rebootRequired = false;
			/*
			 * 3010 = Success, restart required
			 * 0x240005 = Success, restart required by CBS
			 */
			if (_rebootExitCodes.Contains(exitCode))
			{
				// Uninstall handling mirrors install, except that "already uninstalled" replaces
				// "already installed" as a benign code.
				rebootRequired = true;
			}
			else if (ErrorRequiresRecache(exitCode))
			{
				metric.RecacheFiles = true;
				metric.Error = "Recache files required";
			}
			/*
			 * Other successful exit code
			 * 0x240007 = Package/patch is already uninstalled; no further action is required
			 */
			else if (!_successtExitCodes.Contains(exitCode) && !_alreadyUninstallaledExitCodes.Contains(exitCode))
			{
				metric.Error = string.Format("Uninstallation finished with unsupported exit code [{0}].", exitCode);
				_logger.WarnFormat("DismInstaller => Uninstallation finished with unsupported exit code [{0}] for patch [{1}] {2}.", exitCode, metric.Guid, metric.Title);
			}
		}

		#endregion Protected methods
	}
}
