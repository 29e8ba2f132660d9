/*
 * An exception that can carry a DownloadStatusInfo, given through the second constructor or the
 * property and left null by the parameterless constructor.
 */
using System;

using dradaria.agent.framework.Communication.DataStructures;

namespace dradaria.agent.framework.Communication.APC
{
	[Serializable]
	public class RepositoryResourceDoesNotExistException : Exception
	{

		private DownloadStatusInfo downloadStatusinfo;

		public RepositoryResourceDoesNotExistException()
		{
			
		}

		public RepositoryResourceDoesNotExistException(DownloadStatusInfo downloadStatusInfo)
		{
			downloadStatusinfo = downloadStatusInfo;
		}
		
		public DownloadStatusInfo DownloadStatusinfo
		{
			get { return downloadStatusinfo; }
			set { downloadStatusinfo = value; }
		}
	}		
}
