/*
 * Serializable record that pairs a download status with an optional start time and a public
 * Notification field.
 */
using dradaria.agent.framework.util;
using System;
using System.Text;

namespace dradaria.agent.framework.Communication.DataStructures
{
	[Serializable()]
	public class DownloadStatusInfo
	{
		private DownloadStatus downloadStatus;
		private DateTime? timeStarted;
		public Notification Notification;

		public DownloadStatus DownloadStatus
		{
			get { return downloadStatus; }
			set { downloadStatus = value; }
		}
		
		public DateTime? TimeStarted
		{
			get { return timeStarted; }
			set { timeStarted = value; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Only the start time is written out. A null TimeStarted leaves nothing after the
			// equals sign, and the status and notification never appear.
			sb.AppendLine("TimeStarted=" + timeStarted.ToString());

			return sb.ToString();
		}
	}
}
