using System;
using System.IO;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.Communication.DataStructures
{
	/// <summary>
	/// Serializable description of one repository file, passed by value to the probe in remoting
	/// calls.
	/// </summary>
	[Serializable()]
	public class FileDescription
	{
		private string resourcePath;
		
		/// <summary>
		/// An empty path is rejected here, so LocalPath can always combine a non-empty name.
		/// </summary>
		public FileDescription(string resourcePath)
		{
			if (string.IsNullOrEmpty(resourcePath))
			{
				throw new ArgumentException("Cannot be null or empty", "resourcePath");
			}

			this.resourcePath = resourcePath;
		}

		/// <summary>
		/// A relative path pointing to an uniquely identified resource
		/// in the repository.
		/// </summary>
		public string ResourcePath
		{
			get { return resourcePath; }
		}

		/// <summary>
		/// Version of the resource
		/// </summary>
		public string Version;
		
		/// <summary>
		/// The checksum of the file this description refers to using a SHA-1 hash algorithm
		/// </summary>
		public string Checksum;

		/// <summary>
		/// The size in bytes of the file this description refers to
		/// </summary>
		public Int64 Size;
	
		/// <summary>
		/// A path a client can use to download the resource.
		/// </summary>
		public string DownloadUri;
			
		/// <summary>
		/// Where would this resource exist on a local machine ?
		/// </summary>
		public string LocalPath
		{
			get
			{
				// An agent keeps its catalogs and downloads in its temp folder, where AbstractDownloader
				// and GenericFileContentHelper read them; other appliances in the repository.
				if (ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.agent || ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.RMM)
				{
					if (resourcePath.StartsWith("http:") ||
						resourcePath.StartsWith("https:"))
					{
						int lastIndex = resourcePath.LastIndexOf('/') + 1;
						int length = resourcePath.Length - lastIndex;
						return CombineWithinFolder(Utility.GetTempFolder(), resourcePath.Substring(lastIndex, length));
					}
					else
					{
						return CombineWithinFolder(Utility.GetTempFolder(), resourcePath);
					}
				}
				else
				{
					if (resourcePath.StartsWith("http:") ||
						resourcePath.StartsWith("https:"))
					{
						int lastIndex = resourcePath.LastIndexOf('/') + 1;
						int length = resourcePath.Length - lastIndex;
						return CombineWithinFolder(Utility.GetRepositoryFolder(), resourcePath.Substring(lastIndex, length));
					}
					else
					{
						return CombineWithinFolder(Utility.GetRepositoryFolder(), resourcePath);
					}
				}
			}
		}

		/// <summary>
		/// Throws if the resolved path leaves the base folder, for example "..\x" under "C:\Repo".
		/// The result is the combined path, not the normalized full path. The base gets a trailing
		/// separator so that "C:\Repo" does not also match "C:\RepoOther".
		/// </summary>
		private static string CombineWithinFolder(string baseFolder, string relativePath)
		{
			string combined = Path.Combine(baseFolder, relativePath);
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseFull += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);
			if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("Resource path resolves outside of the local folder: " + relativePath);
			}
			return combined;
		}

		/// <summary>
		/// When false, a file only has to exist and be non-empty; size and checksum are not
		/// compared.
		/// </summary>
		public bool VerifySizeAndChecksum = true;

		/// <summary>
		/// Validate the local copy of the file by computing its checksum
		/// and comparing it against the one in this description
		/// </summary>
		public bool IsValid
		{
			// Any exception, such as a missing file or an unreadable hash, makes the result false.
			get
			{
				bool result = true;

				try
				{
					if(result && VerifySizeAndChecksum)
					{
						if (string.IsNullOrEmpty(this.LocalPath) || !File.Exists(this.LocalPath))
						{
							result = false;
						}

						// This check still runs after a missing file has set result to false.
						// FileInfo.Length then throws, and the catch keeps the result false.
						FileInfo fileInfo = new FileInfo(this.LocalPath);
						if (fileInfo.Length != this.Size ||
							string.Compare(SHA1Helper.ComputeFileChecksum(this.LocalPath, null), this.Checksum, true) != 0)
						{
							result = false;
						}	
					}
					else
					{
						if (string.IsNullOrEmpty(this.LocalPath) || !File.Exists(this.LocalPath))
						{
							result = false;
						}
						else
						{
							FileInfo fileInfo = new FileInfo(this.LocalPath);
							if (fileInfo.Length == 0)
							{
								return result = false;
							}
						}
					}
				}
				catch
				{
					result = false;
				}

				return result;
			}
		}

		/// <summary>
		/// Like IsValid, but checks a caller-supplied path instead of LocalPath. The download uses
		/// this to validate the file it just wrote.
		/// </summary>
		public bool IsFileValid(string filePath)
		{
			var fileIsValid = false;

			try
			{
				if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
				{
					FileInfo fileInfo = new FileInfo(filePath);
					if (VerifySizeAndChecksum)
					{
						if (fileInfo.Length == this.Size &&
							string.Compare(SHA1Helper.ComputeFileChecksum(filePath, null), this.Checksum, true) == 0)
						{
							fileIsValid = true;
						}
					}
					else
					{
						if (fileInfo.Length > 0)
						{
							fileIsValid = true;
						}
					}
				}
			}
			catch
			{
				fileIsValid = false;
			}

			return fileIsValid;
		}

		/// <summary>
		/// The checksum comparison ignores case, so upper-case and lower-case hex digests match.
		/// </summary>
		public bool Compare(string checksum, Int64 size)
		{
			return (size == this.Size &&
				string.Compare(checksum, this.Checksum, true) == 0);
		}
	}
}
