/*
 * Loads GenericFiles.xml from a local folder, picks the Range element that matches the running
 * assembly's version, and turns its GenericFile elements into GenericFileComponent objects
 * filtered by the device OS version. There are two independent caches, one for the AVDefender file
 * types and one for everything else, each guarded by its own lock and stamped with the file's
 * last-write ticks. Every lookup first asks AbstractDownloader to refresh the catalog. It then
 * rebuilds the matching cache when a new file arrived, the timestamp moved, or a valid file left
 * the cache empty, and finally filters the cached array by type, id, architecture or version.
 */
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.util;
using SISRepository.Xmls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml.Linq;
namespace dradaria.agent.framework.Communication
{
	public class GenericFileContentHelper : IGenericFileContentHelper
	{
		/// <summary>
		/// Last-write ticks of GenericFiles.xml seen at the latest non-AVD rebuild; each call
		/// compares it with the file on disk to detect outside changes.
		/// </summary>
		private long LastFileDtTm;
		private long LastFileDtTmAVD;
		/// <summary>
		/// Cached results; null means nothing usable was parsed or a failed lookup cleared it,
		/// which forces a rebuild on the next call once the catalog is reported valid.
		/// </summary>
		private GenericFileComponent[] _allComponents;
		private GenericFileComponent[] _allComponentsAVD;
		/// <summary>
		/// File types in this set use the AVD cache and lock, and their OS filter uses the WMI
		/// version instead of the registry value; membership ignores case.
		/// </summary>
		public static readonly HashSet<string> AVDefenderFileTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"AVDefenderBase",
			"AVDefender",
			"AVDefenderCleaner"
		};
		private static readonly GenericFileContentHelper instance = new GenericFileContentHelper();
		public static GenericFileContentHelper Instance
		{
			get
			{
				return instance;
			}
		}
		public bool IsAVDefenderFileType(string fileType)
		{
			return AVDefenderFileTypes.Contains(fileType);
		}
		/// <summary>
		/// The three refresh conditions are tried in order and at most one rebuild happens per
		/// call. For example, with no new download and an unchanged timestamp, an empty cache is
		/// rebuilt only if UpdateCatalogGenericFilesNew reported the file valid. The cached array
		/// itself is returned, so callers share it.
		/// </summary>
		public GenericFileComponent[] GetGenericFileComponents(IAgentLog logger = null, bool isAVD = false)
		{
			bool isNewFileDownloaded;
			bool isValidGenericFile;
			// The AVD path returns from inside its own lock, so the code after this block runs
			// only for other file types.
			if (isAVD)
			{
				lock (_lockAVD)
				{
					isValidGenericFile = AbstractDownloader.Instance.UpdateCatalogGenericFilesNew(out isNewFileDownloaded);
					if (logger != null && logger.IsDebugEnabled)
					{
						logger.DebugFormat(" -- Downloader -- GetGenericFileComponents(AVD): IsNewFileDownloaded : {0}, IsValidGenericFile :{1}, LastFileDtTm: {2} ", isNewFileDownloaded, isValidGenericFile, LastFileDtTmAVD);
					}
					if (isNewFileDownloaded)
					{
						PopulateAllComponents(logger, true);
						if (logger != null && logger.IsWarnEnabled)
						{
							logger.Warn(" -- Downloader -- GetGenericFileComponents(AVD): ConditionMatched : isNewFileDownloaded ");
						}
					}
					else if (LastFileDtTmAVD != GetGenericFileTimestamp())
					{
						// Catches a file that changed on disk without a download being reported in
						// this call; when the file cannot be read, -1 is compared, and -1 on both
						// sides counts as unchanged.
						PopulateAllComponents(logger, true);
						if (logger != null && logger.IsWarnEnabled)
						{
							logger.Warn(" -- Downloader -- GetGenericFileComponents(AVD): ConditionMatched : LastFile timestamp ");
						}
					}
					else if (isValidGenericFile && (_allComponentsAVD == null || _allComponentsAVD.Length == 0))
					{
						PopulateAllComponents(logger, true);
						if (logger != null && logger.IsWarnEnabled)
						{
							logger.Warn(" -- Downloader -- GetGenericFileComponents(AVD): ConditionMatched : isValidGenericFile ");
						}
					}
					// The failure is only logged; null or an empty array is still returned, so
					// callers must handle both.
					if ((_allComponentsAVD == null || _allComponentsAVD.Length == 0) && logger != null && logger.IsErrorEnabled)
					{
						logger.Error(" -- Downloader -- GetGenericFileComponents(AVD): Failed to retrieve information from GenericFile.xml");
					}
					return _allComponentsAVD;
				}
			}
			lock (_lock)
			{
				isValidGenericFile = AbstractDownloader.Instance.UpdateCatalogGenericFilesNew(out isNewFileDownloaded);
				if (logger != null && logger.IsDebugEnabled)
				{
					logger.DebugFormat(" -- Downloader -- GetGenericFileComponents: IsNewFileDownloaded : {0}, IsValidGenericFile :{1}, LastFileDtTm: {2} ", isNewFileDownloaded, isValidGenericFile, LastFileDtTm);
				}
				if (isNewFileDownloaded)
				{
					PopulateAllComponents(logger);
					if (logger != null && logger.IsWarnEnabled)
					{
						logger.Warn(" -- Downloader -- GetGenericFileComponents: ConditionMatched : isNewFileDownloaded ");
					}
				}
				else if (LastFileDtTm != GetGenericFileTimestamp())
				{
					PopulateAllComponents(logger);
					if (logger != null && logger.IsWarnEnabled)
					{
						logger.Warn(" -- Downloader -- GetGenericFileComponents: ConditionMatched : LastFile timestamp ");
					}
				}
				else if (isValidGenericFile && (_allComponents == null || _allComponents.Length == 0))
				{
					PopulateAllComponents(logger);
					if (logger != null && logger.IsWarnEnabled)
					{
						logger.Warn(" -- Downloader -- GetGenericFileComponents: ConditionMatched : isValidGenericFile ");
					}
				}
				if ((_allComponents == null || _allComponents.Length == 0) && logger != null && logger.IsErrorEnabled)
				{
					logger.Error(" -- Downloader -- GetGenericFileComponents: Failed to retrieve information from GenericFile.xml");
				}
				return _allComponents;
			}
		}
		/// <summary>
		/// Returns the first component whose type, id and architecture all match, ignoring case,
		/// searching only the cache chosen by the file type.
		/// </summary>
		public GenericFileComponent GetGenericFileComponent(string fileType, string fileId, string architecture, IAgentLog logger = null)
		{
			bool isAVD = IsAVDefenderFileType(fileType);
			if (logger != null && logger.IsDebugEnabled)
			{
				logger.DebugFormat(" -- Downloader -- GetGenericFileComponent: FileType : {0}, FieldId : {1}, Architecture {2}", fileType, fileId, architecture);
			}
			GenericFileComponent[] allComponents = GetGenericFileComponents(logger, isAVD);
			if (allComponents == null || allComponents.Length == 0)
			{
				return null;
			}
			if (logger != null && logger.IsWarnEnabled)
			{
				logger.WarnFormat(" -- Downloader -- GetGenericFileComponent: ItemsFoundOnThisRange : {0}", allComponents.Length);
			}
			foreach (GenericFileComponent current in from component in allComponents
			where component.FileType.Equals(fileType, StringComparison.OrdinalIgnoreCase) && component.FileId.Equals(fileId, StringComparison.OrdinalIgnoreCase) && component.Architecture.Equals(architecture, StringComparison.OrdinalIgnoreCase)
			select component)
			{
				return current;
			}
			// On a miss, DeleteGenericFiles is set in DownloaderConfig and the relevant cache is
			// dropped, so the next call re-parses the catalog through the
			// valid-file-with-empty-cache branch.
			DownloaderConfig.Instance.DeleteGenericFiles = true;
			if (logger != null && logger.IsErrorEnabled)
			{
				logger.ErrorFormat(" -- Downloader -- GetGenericFileComponent: Failed to find. FileType : {0}, FieldId : {1}, Architecture {2}", fileType, fileId, architecture);
			}
			if (isAVD)
			{
				_allComponentsAVD = null;
			}
			else
			{
				_allComponents = null;
			}
			return null;
		}
		/// <summary>
		/// A null cache returns null, but an empty cache or no match returns an empty array.
		/// Results are ordered by the version attribute compared as text, so "10.0" sorts before
		/// "9.0".
		/// </summary>
		public GenericFileComponent[] GetGenericFileComponentS(string fileType, string architecture, IAgentLog logger = null)
		{
			if (logger != null && logger.IsDebugEnabled)
			{
				logger.DebugFormat(" -- Downloader -- GetGenericFileComponentS: FileType : {0}", fileType);
			}
			bool isAVD = IsAVDefenderFileType(fileType);
			GenericFileComponent[] allComponents = GetGenericFileComponents(logger, isAVD);
			List<GenericFileComponent> list = new List<GenericFileComponent>();
			if (allComponents == null)
			{
				return null;
			}
			foreach (GenericFileComponent current in from component in allComponents
			where component.FileType.Equals(fileType, StringComparison.OrdinalIgnoreCase) && component.Architecture.Equals(architecture, StringComparison.OrdinalIgnoreCase)
			select component)
			{
				list.Add(current);
			}
			if (list.Count == 0 && logger != null && logger.IsErrorEnabled)
			{
				logger.ErrorFormat(" -- Downloader -- GetGenericFileComponentS: Failed to find. FileType : {0}", fileType);
			}
			return (from o in list
			orderby o.GenericFileVersion
			select o).ToArray<GenericFileComponent>();
		}
		/// <summary>
		/// Picks the candidate whose parsed version equals Expected by value; Version treats absent
		/// parts as distinct, so "1.2" does not match 1.2.0. A non-numeric version attribute makes
		/// the Version constructor throw.
		/// </summary>
		public GenericFileComponent GetGenericFileComponent(string fileType, string architecture, Version Expected, IAgentLog logger = null)
		{
			GenericFileComponent[] genericFileComponentS = GetGenericFileComponentS(fileType, architecture, logger);
			if (genericFileComponentS == null)
			{
				return null;
			}
			GenericFileComponent[] array = genericFileComponentS;
			for (int i = 0; i < array.Length; i++)
			{
				GenericFileComponent genericFileComponent = array[i];
				Version version = new Version(genericFileComponent.GenericFileVersion);
				if (version == Expected)
				{
					return genericFileComponent;
				}
			}
			return null;
		}
		/// <summary>
		/// The field initializer runs before the constructor body, so this is empty only while the
		/// constructor is running.
		/// </summary>
		private string genericFilesFolder = string.Empty;
		private readonly object _lock = new object();
		private readonly object _lockAVD = new object();
		/// <summary>
		/// Private, so only the static instance exists; agent deployments read the catalog from the
		/// temp folder, and all other deploy types from the repository folder.
		/// </summary>
		private GenericFileContentHelper()
		{
			genericFilesFolder = ((ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.agent) ? Utility.GetTempFolder() : Utility.GetRepositoryFolder());
		}
		/// <summary>
		/// Rebuilds one cache from the XML. The timestamp is recorded before parsing, so a file
		/// that then fails to parse does not trigger the timestamp branch again until it changes.
		/// The finally block stores whatever was collected, or null if nothing was, so an exception
		/// partway through keeps the entries parsed before it.
		/// </summary>
		private void PopulateAllComponents(IAgentLog logger, bool isAVD = false)
		{
			List<GenericFileComponent> list = new List<GenericFileComponent>();
			string oSVersionString = getOSVersionString(logger, isAVD);
			try
			{
				if (logger != null && logger.IsDebugEnabled)
				{
					logger.Debug(" -- Downloader -- PopulateAllComponents: Enter");
				}
				if (isAVD)
				{
					LastFileDtTmAVD = GetGenericFileTimestamp();
				}
				else
				{
					LastFileDtTm = GetGenericFileTimestamp();
				}
				// Throws when no range fits the assembly version; the catch below then leaves this
				// cache null.
				string versionName = GetRangeFromCatalogFile(logger).Name;
				using (FileStream stream = new FileStream(Path.Combine(genericFilesFolder, "GenericFiles.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					XElement content = XElement.Load(stream);
					// Only GenericFile children of Range elements whose Name equals the selected
					// range, ignoring case, are read; a missing required attribute or a
					// non-numeric Size throws and ends parsing.
					foreach (XElement current in (from c in content.Elements("Range")
					where c.Attribute("Name").Value.Equals(versionName, StringComparison.OrdinalIgnoreCase)
					select c).SelectMany((XElement c) => c.Elements("GenericFile")))
					{
						GenericFileComponent genericFileComponent = new GenericFileComponent
						{
							GenericFileVersion = current.Attribute("Version").Value,
							FileType = current.Attribute("Type").Value,
							FileId = current.Attribute("FileID").Value,
							Checksum = current.Attribute("Checksum").Value,
							Size = long.Parse(current.Attribute("Size").Value),
							Architecture = current.Attribute("Architecture").Value,
							FileName = current.Attribute("Name").Value.Trim()
						};
						if (current.Attribute("IsURL") != null)
						{
							genericFileComponent.IsUrl = bool.Parse(current.Attribute("IsURL").Value);
						}
						if (current.Attribute("Condition") != null)
						{
							genericFileComponent.Condition = current.Attribute("Condition").Value.Trim();
						}
						if (current.Attribute("ComponentVersion") != null)
						{
							genericFileComponent.ComponentVersion = new Version(current.Attribute("ComponentVersion").Value.Trim());
						}
						// URL entries keep their name minus a trailing "(64)" or "(32)", so
						// "setup(64)" becomes "setup"; local entries become relative paths such as
						// GenericFiles\R1\setup.exe for a range named R1.
						if (genericFileComponent.IsUrl)
						{
							if (genericFileComponent.FileName.EndsWith("(64)") || genericFileComponent.FileName.EndsWith("(32)"))
							{
								genericFileComponent.FileName = genericFileComponent.FileName.Substring(0, genericFileComponent.FileName.Length - 4);
							}
						}
						else
						{
							genericFileComponent.FileName = string.Format("GenericFiles\\{0}\\{1}", versionName, genericFileComponent.FileName);
						}
						// Runs after the name rewrite so FileInfo carries the final name;
						// SupportedOS, set just below, is not part of FileDescription.
						genericFileComponent.SetFileDescription(true);
						if (current.Attribute("SupportedOS") != null)
						{
							genericFileComponent.SupportedOS = current.Attribute("SupportedOS").Value.Trim();
						}
						// An exact OS match replaces any earlier entry with the same type, id and
						// architecture (compared case-sensitively here), so an OS-specific entry
						// wins whatever its position in the file.
						if (hardCheckSupportedOS(genericFileComponent.SupportedOS, oSVersionString, logger))
						{
							foreach (GenericFileComponent current2 in list)
							{
								if (current2.FileType == genericFileComponent.FileType && current2.FileId == genericFileComponent.FileId && current2.Architecture == genericFileComponent.Architecture)
								{
									list.Remove(current2);
									break;
								}
							}
							list.Add(genericFileComponent);
						}
						// A remaining entry is added only when no entry with its key exists yet
						// and the soft check passes. On device "10.0", a generic entry followed by
						// one listing "6.3,10.0" ends with only the second; in the reverse order
						// the generic one is skipped. An entry listing only "6.1" is dropped.
						bool flag = false;
						foreach (GenericFileComponent current3 in list)
						{
							if (current3.FileType == genericFileComponent.FileType && current3.FileId == genericFileComponent.FileId && current3.Architecture == genericFileComponent.Architecture)
							{
								flag = true;
								break;
							}
						}
						if (!flag && softCheckSupportedOS(genericFileComponent.SupportedOS, oSVersionString, logger))
						{
							list.Add(genericFileComponent);
						}
					}
				}
				if (logger != null && logger.IsDebugEnabled)
				{
					logger.Debug(" -- Downloader -- PopulateAllComponents: Exit");
				}
			}
			catch (Exception arg)
			{
				if (logger != null && logger.IsWarnEnabled)
				{
					logger.WarnFormat("-- Downloader -- PopulateAllComponents: Failed. Exception : {0}", arg);
				}
			}
			finally
			{
				if (list.Count > 0)
				{
					if (isAVD)
					{
						_allComponentsAVD = list.ToArray();
					}
					else
					{
						_allComponents = list.ToArray();
					}
				}
				else if (isAVD)
				{
					_allComponentsAVD = null;
				}
				else
				{
					_allComponents = null;
				}
			}
		}
		/// <summary>
		/// For AVD, reads Version from Win32_OperatingSystem over WMI and keeps the first two
		/// dot-separated parts, so "10.0.19045" becomes "10.0". Otherwise it reads the
		/// CurrentVersion registry value as is. Any exception is logged and null is returned, which
		/// makes the hard check fail and the soft check pass for every entry.
		/// </summary>
		private string getOSVersionString(IAgentLog logger, bool isAVD = false)
		{
			string text = null;
			try
			{
				if (isAVD)
				{
					using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem"))
					{
						using (ManagementObjectCollection collection = searcher.Get())
						{
							foreach (ManagementObject mobj in collection)
							{
								object @object = mobj["Version"];
								if (@object != null)
								{
									text = @object.ToString();
									if (string.IsNullOrEmpty(text))
									{
										break;
									}
									string[] array = text.Split(new char[]
									{
										'.'
									});
									// A version with fewer than two parts is kept as the raw text.
									if (array.Length < 2)
									{
										break;
									}
									text = string.Format("{0}.{1}", array[0], array[1]);
									break;
								}
							}
						}
					}
				}
				else
				{
					text = RegistryUtil.ReadRegKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentVersion");
				}
				if (logger != null && logger.IsDebugEnabled)
				{
					logger.DebugFormat("Current device OSVersion found: {0}", text);
				}
				return text;
			}
			catch (Exception ex)
			{
				if (logger != null && logger.IsErrorEnabled)
				{
					logger.ErrorFormat("Caught Exception reading OSVersion: {0}", ex.Message);
				}
			}
			return null;
		}
		/// <summary>
		/// Exact, case-insensitive match of the device OS against each comma-separated entry; null
		/// on either side fails. Entries are not trimmed, so "6.3, 10.0" does not match "10.0".
		/// </summary>
		private bool hardCheckSupportedOS(string supportedOS, string deviceOS, IAgentLog logger)
		{
			if (supportedOS == null || deviceOS == null)
			{
				return false;
			}
			string[] array = supportedOS.Split(new char[]
			{
				','
			});
			for (int i = 0; i < array.Length; i++)
			{
				if (string.Compare(deviceOS, array[i], true) == 0)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Same comparison as the hard check, except that an empty or null list, or an unknown
		/// device OS, counts as supported.
		/// </summary>
		private bool softCheckSupportedOS(string supportedOS, string deviceOS, IAgentLog logger)
		{
			if (string.IsNullOrEmpty(supportedOS) || string.IsNullOrEmpty(deviceOS))
			{
				return true;
			}
			string[] array = supportedOS.Split(new char[]
			{
				','
			});
			for (int i = 0; i < array.Length; i++)
			{
				if (string.Compare(deviceOS, array[i], true) == 0)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// When no range fits, deletes the SIS generic-files meta file and retries once, then
		/// throws if there is still no range; every exception is logged and rethrown to the caller.
		/// </summary>
		private GenericFilesRange GetRangeFromCatalogFile(IAgentLog logger)
		{
			if (logger != null && logger.IsInfoEnabled)
			{
				logger.Info(" -- Downloader -- GetRangeFromCatalogFile: begin");
			}
			GenericFilesRange result;
			try
			{
				Version version = new Version(Utility.GetAssemblyVersion());
				GenericFilesRange sISRange = GetSISRange(version, logger);
				if (sISRange == null)
				{
					try
					{
						string message = Utility.DeleteSISGenericFilesMetaFile();
						if (logger != null && logger.IsWarnEnabled)
						{
							logger.InfoFormat(" -- Downloader -- GetRangeFromCatalogFile: GenericFiles Meta file {0} was deleted successfully", message);
						}
					}
					catch (Exception ex)
					{
						if (logger != null && logger.IsWarnEnabled)
						{
							logger.WarnFormat(" -- Downloader -- GetRangeFromCatalogFile: Failed to delete GenericFiles Meta file from repository:" + ex.Message, new object[0]);
						}
					}
					sISRange = GetSISRange(version, logger);
				}
				if (sISRange == null)
				{
					if (logger != null && logger.IsErrorEnabled)
					{
						logger.ErrorFormat(" -- Downloader -- GetRangeFromCatalogFile: Range is null for agentversion:{0}", version);
					}
					throw new Exception(" -- Downloader -- No new version available for download for agentVersion:" + version);
				}
				result = sISRange;
			}
			catch (Exception arg)
			{
				if (logger != null && logger.IsErrorEnabled)
				{
					logger.Error(" -- Downloader -- GetRangeFromCatalogFile: Exception caught in GetRangeFromCatalogFile: ", arg);
				}
				throw;
			}
			finally
			{
				if (logger != null && logger.IsInfoEnabled)
				{
					logger.Info(" -- Downloader -- GetRangeFromCatalogFile: end");
				}
			}
			return result;
		}
		/// <summary>
		/// Returns the first range whose inclusive bounds contain agentVersion, so 2.5 matches a
		/// 2.0–3.0 range; returns null when none fits or when RangeGet returns null.
		/// </summary>
		private GenericFilesRange GetSISRange(Version agentVersion, IAgentLog logger)
		{
			if (logger != null && logger.IsInfoEnabled)
			{
				logger.InfoFormat(" -- Downloader -- GetSISRange: begin", new object[0]);
			}
			GenericFilesXml genericFilesXml = new GenericFilesXml(this.genericFilesFolder);
			GenericFilesRange[] array = genericFilesXml.RangeGet();
			GenericFilesRange genericFilesRange = null;
			if (array != null)
			{
				foreach (GenericFilesRange genericFilesRange2 in 
					from r in array
					where r.MinimumVersion <= agentVersion && r.MaximumVersion >= agentVersion
					select r)
				{
					genericFilesRange = genericFilesRange2;
					if (logger != null && logger.IsInfoEnabled)
					{
						logger.InfoFormat(" -- Downloader -- GetSISRange: Range identified {0}-{1} for agentversion:{2}", genericFilesRange.MinimumVersion, genericFilesRange.MaximumVersion, agentVersion);
						break;
					}
					break;
				}
			}
			if (logger != null && logger.IsInfoEnabled)
			{
				logger.InfoFormat(" -- Downloader -- GetSISRange: end", new object[0]);
			}
			return genericFilesRange;
		}
		/// <summary>
		/// Returns the ticks of the file's last write time; any exception yields -1.
		/// </summary>
		private long GetGenericFileTimestamp()
		{
			try
			{
				FileInfo fileInfo = new FileInfo(Path.Combine(genericFilesFolder, "GenericFiles.xml"));
				return fileInfo.LastWriteTime.Ticks;
			}
			catch
			{
			}
			return -1L;
		}
	}
}
