/*
 * Holds three settable repository paths in a single process-wide instance; it is created eagerly
 * and reachable only through Instance, because the constructor is private.
 */
namespace dradaria.agent.framework.Communication.APC
{
	public class TemporaryRepositoryConfig
	{
		private static readonly TemporaryRepositoryConfig instance = new TemporaryRepositoryConfig();

		public static TemporaryRepositoryConfig Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// This default is used until LocalRepositoryPath is assigned, and it sits under the
		/// ProbeRepositoryPath default.
		/// </summary>
		private string localRepositoryPath = @"C:\Temp\ProbeRepository\Agent Local";

		public string LocalRepositoryPath
		{
			get { return localRepositoryPath; }
			set { localRepositoryPath = value; }
		}
	
		private string probeRepositoryPath = @"C:\Temp\ProbeRepository";

		public string ProbeRepositoryPath
		{
			get { return probeRepositoryPath; }
			set { probeRepositoryPath = value; }
		}

		/// <summary>
		/// This default also lies inside the ProbeRepositoryPath default, but reassigning one path
		/// never updates the others.
		/// </summary>
		private string uninstallerCatalogFile = @"C:\Temp\ProbeRepository\Uninstallers\UninstallerMapping.xml";

		public string UninstallerCatalogFile
		{
			get { return uninstallerCatalogFile; }
			set { uninstallerCatalogFile = value; }
		}

		private TemporaryRepositoryConfig()
		{
		}
	}
}
