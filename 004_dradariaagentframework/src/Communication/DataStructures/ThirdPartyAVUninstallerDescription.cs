/*
 * Serializable description of an uninstaller: the file to download, a folder and an entry point
 * path, each null until assigned.
 */
using System;

namespace dradaria.agent.framework.Communication.DataStructures
{
	[Serializable()]
	public class ThirdPartyAVUninstallerDescription
	{
		private FileDescription fileToDownload;
		private string entryPointPath;
		private string folder;

		public FileDescription FileToDownload
		{
			get { return fileToDownload; }
			set { fileToDownload = value; }
		}

		/// <summary>
		/// Exposes the entryPointPath field under a shorter name.
		/// </summary>
		public string EntryPoint
		{
			get { return entryPointPath; }
			set { entryPointPath = value; }
		}

		public string Folder
		{
			get { return folder; }
			set { folder = value; }
		}
	}
}
