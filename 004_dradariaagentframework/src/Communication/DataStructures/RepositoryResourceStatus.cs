/*
 * Serializable record of a resource download's progress: whether it completed, how many bytes have
 * arrived, the version, and when the download began and last received a block.
 */
using System;

namespace dradaria.agent.framework.Communication.DataStructures
{
	[Serializable()]
	public class RepositoryResourceStatus
	{
		private bool existsCompleted;
		private Int64 sizeDownloaded;
		private string version;
		/// <summary>
		/// These DateTime fields hold DateTime.MinValue until set, so an unset time cannot be told
		/// apart by a null check.
		/// </summary>
		private DateTime downloadStartTime;
		private DateTime lastPacketReceivedTime;

		public bool ExistsCompleted
		{
			get { return existsCompleted; }
			set { existsCompleted = value; }
		}

		public Int64 SizeDownloaded
		{
			get { return sizeDownloaded; }
			set { sizeDownloaded = value; }
		}
		
		public string Version
		{
			get { return version; }
			set { version = value; }
		}

		public DateTime DownloadStartTime
		{
			get { return downloadStartTime; }
			set { downloadStartTime = value; }
		}

		//Track the last time we received a block of the file we are downloading
		public DateTime LastPacketReceivedTime
		{
			get { return lastPacketReceivedTime; }
			set { lastPacketReceivedTime = value; }
		}
	}
}
