/*
 * Keeps the downloader settings in one shared instance whose private constructor calls Load when
 * the class is first used. Each property setter changes its field and then calls Save, so a change
 * goes back through the ConfigurationFile base.
 */
using System;
using dradaria.agent.framework.Configuration;

namespace dradaria.agent.framework.Communication
{
	[ConfigurationFile("DownloaderConfig.xml","../config")]
	public class DownloaderConfig : ConfigurationFile
	{
		[ConfigurationItem]
		bool deleteGenericFiles = false;
		[ConfigurationItem]
		DateTime? skipProbesUntil = null;
		[ConfigurationItem]
		DateTime? endpointPrioritizeDateTime = null;
		[ConfigurationItem]
		string probesHistory;
		[ConfigurationItem]
		public bool IsGenericFilesCatalogDownloadFailed = false;

		private static readonly DownloaderConfig instance = new DownloaderConfig();
		public static DownloaderConfig Instance { get { return instance; } }

		private DownloaderConfig()
		{
			this.Load();
		}

		public bool DeleteGenericFiles
		{
			get { return this.deleteGenericFiles ; }
			set 
			{ 
				// Save runs only when the value actually differs, so setting the same value again
				// writes nothing.
				if(value != this.deleteGenericFiles)
				{
					this.deleteGenericFiles = value;
					this.Save();
				}
			}
		}

		public DateTime? SkipProbesUntil
		{
			get { return this.skipProbesUntil; }
			set
			{
				if (value != this.skipProbesUntil)
				{
					this.skipProbesUntil = value;
					this.Save();
				}
			}
		}
		public DateTime? EndpointPrioritizeDateTime
		{
			get { return this.endpointPrioritizeDateTime; }
			set
			{
				// Unlike DeleteGenericFiles and SkipProbesUntil, this setter calls Save on every
				// assignment, even an unchanged value.
				this.endpointPrioritizeDateTime = value;
				this.Save();
			}
		}

		public string ProbesHistory
		{
			get { return this.probesHistory; }
			set
			{
				this.probesHistory = value;
				this.Save();
			}
		}
	}
}
