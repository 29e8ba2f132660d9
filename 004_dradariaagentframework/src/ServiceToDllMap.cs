/*
 * Keeps one process-wide table of module records, keyed by service ID, mapping each service to a
 * file, class, download path, scheduler type and SHA-1 digest. UpdateModuleMap replaces the whole
 * table and sets IsUpdated. The getters then read single fields, either by service ID or by
 * scanning file names without regard to case. The singleton and table are static, and the updater
 * and most getters lock the table's SyncRoot, so readers never see a half-rebuilt table. Failed
 * lookups are logged and answered with null instead of throwing.
 */
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework
{
	public class ServiceToDllMap
	{
		private static ServiceToDllMap instance = new ServiceToDllMap();
		/// <summary>
		/// Static, so every caller of Instance shares it; holds T_MMS_Module values keyed by their
		/// ServiceID.
		/// </summary>
		private static System.Collections.Hashtable moduleMap = new System.Collections.Hashtable();
		private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(ServiceToDllMap)));
		/// <summary>
		/// Reflects only the latest UpdateModuleMap call: true after a rebuild, false after a null
		/// array or an outer failure.
		/// </summary>
		private bool isUpdated;

		private ServiceToDllMap()
		{
		}

		public static ServiceToDllMap Instance
		{
			get
			{
				return instance;
			}
		}

		public bool IsUpdated
		{
			get
			{
				return isUpdated;
			}
		}

		/// <summary>
		/// A null array returns false and leaves the old table in place. Otherwise the table is
		/// cleared and refilled under the lock, and the call returns true even if single entries
		/// failed to add.
		/// </summary>
		public bool UpdateModuleMap(T_MMS_Module[] moduleArray)
		{
			bool result = false;

			try
			{
				if(moduleArray != null)
				{
					if( Logger.IsInfoEnabled ) Logger.Info("UpdateModuleMap: begin");

					lock(moduleMap.SyncRoot)
					{
						// Clearing first drops service IDs that are absent from the new array.
						moduleMap.Clear();

						foreach(T_MMS_Module module in moduleArray)
						{
							try
							{
								// When two modules share a ServiceID, the first in the array is
								// kept and later ones are skipped silently.
								if(moduleMap[module.ServiceID] == null)
								{
									moduleMap.Add(module.ServiceID, module);
								}
							}
							catch(System.Exception exp)
							{
								if( Logger.IsErrorEnabled )Logger.ErrorFormat("UpdateModuleMap: exception caught:{0} serviceID:{1}", exp.Message, module.ServiceID);
							}
						}
					}

					result = true;

					if( Logger.IsInfoEnabled ) Logger.Info("UpdateModuleMap: end");
				}
			}
			catch(System.Exception e)
			{
				if( Logger.IsErrorEnabled )Logger.ErrorFormat("UpdateModuleMap: exception caught: {0}", e.Message);
			}

			isUpdated = result;

			return result;
		}

		/// <summary>
		/// Returns the shared table itself rather than a copy, so later UpdateModuleMap calls
		/// change what the caller holds.
		/// </summary>
		public System.Collections.Hashtable getModuleMap()
		{
			try
			{
				lock(moduleMap.SyncRoot)
				{
					return moduleMap;
				}
			}
			catch(System.Exception e)
			{
				if( Logger.IsErrorEnabled )Logger.Error( "Failed to get module map table" );
				if( Logger.IsErrorEnabled )Logger.Error(e, e);
			}

			return null;
		}
		public string getFileName(int serviceId)
		{
			string fileName = null;

			try
			{
				lock(moduleMap.SyncRoot)
				{
					// An unknown service ID yields null here, so the next line throws; the catch
					// logs it and null is returned. The other lookups by ID follow the same
					// pattern.
					T_MMS_Module m = (T_MMS_Module)moduleMap[serviceId];
					fileName = m.Filename;
				}
			}
			catch(System.Exception e)
			{
				if( Logger.IsErrorEnabled )Logger.ErrorFormat( "Failed to get module file name with service id: {0}.", serviceId );
				if( Logger.IsErrorEnabled )Logger.Error(e, e);
			}

			return fileName;
		}

		public string getDownloadPath(int serviceId)
		{
			string path = null;

			try
			{
				lock(moduleMap.SyncRoot)
				{
					T_MMS_Module m = (T_MMS_Module)moduleMap[serviceId];
					path = m.DownloadPath;
				}
			}
			catch(System.Exception e)
			{
				if( Logger.IsErrorEnabled )Logger.ErrorFormat( "Failed to get module download path with service id: {0}.", serviceId );
				if( Logger.IsErrorEnabled )Logger.Error(e, e);
			}

			return path;
		}

		/// <summary>
		/// Compares file names ignoring case, so "Agent.DLL" matches "agent.dll"; the first match
		/// wins, and null comes back when none matches.
		/// </summary>
		public string getDownloadPath(string fileName)
		{
			string path = null;

			try
			{
				lock(moduleMap.SyncRoot)
				{
					foreach(T_MMS_Module m in moduleMap.Values)
					{
						if(string.Compare(m.Filename, fileName, true) == 0)
						{
							path = m.DownloadPath;
							break;
						}
					}
				}
			}
			catch(System.Exception e)
			{
				if( Logger.IsErrorEnabled )Logger.ErrorFormat( "Failed to get module download path with file name: {0}.", fileName );
				if( Logger.IsErrorEnabled )Logger.Error(e, e);
			}

			return path;
		}

		public string getClassName(int serviceId)
		{
			string name = null;

			try
			{
				lock(moduleMap.SyncRoot)
				{
					T_MMS_Module m = (T_MMS_Module)moduleMap[serviceId];
					name = m.Classname;
				}
			}
			catch(System.Exception e)
			{
				if( Logger.IsErrorEnabled )Logger.ErrorFormat( "Failed to get module class name with service id: {0}.", serviceId );
				if( Logger.IsErrorEnabled )Logger.Error(e, e);
			}

			return name;
		}

		public string getSchedulerType(int serviceId)
		{
			string type = null;

			try
			{
				// Service ID 200 is answered with the run-once scheduler constant without
				// consulting the table, so it works even before any update.
				if( serviceId == 200)
				{
					type = dradaria.agent.framework.util.Keys.SCHEDULER_RUN_ONCE;
				}
				else
				{
					lock(moduleMap.SyncRoot)
					{
						T_MMS_Module m = (T_MMS_Module)moduleMap[serviceId];
						type = m.SchedulerType;
					}
				}
			}
			catch(System.Exception e)
			{
				if( Logger.IsErrorEnabled )Logger.ErrorFormat( "Failed to get module scheduler type with service id: {0}.", serviceId );
				if( Logger.IsErrorEnabled )Logger.Error(e, e);
			}

			return type;
		}

		public string getChecksum(int serviceId)
		{
			string checksum = null;
			try
			{
				lock(moduleMap.SyncRoot)
				{
					T_MMS_Module m = (T_MMS_Module)moduleMap[serviceId];
					checksum = m.SHA1digest;
				}
			}
			catch(System.Exception e)
			{
				if( Logger.IsErrorEnabled )Logger.ErrorFormat( "Failed to get module checksum with service id: {0}.", serviceId );
				if( Logger.IsErrorEnabled )Logger.Error(e, e);
			}

			return checksum;
		}

		public string getSHA1digest(string fileName)
		{
			string sha1 = null;

			try
			{
				lock(moduleMap.SyncRoot)
				{
					foreach(T_MMS_Module m in moduleMap.Values)
					{
						if(string.Compare(m.Filename, fileName, true) == 0)
						{
							sha1 = m.SHA1digest;
							break;
						}
					}
				}
			}
			catch(System.Exception e)
			{
				if( Logger.IsErrorEnabled ) Logger.ErrorFormat( "Failed to get module checksum with file name: {0}.", fileName );
				if( Logger.IsErrorEnabled ) Logger.Error(e, e);
			}
			return sha1;
		}

		/// <summary>
		/// Builds a CRLF-separated description of every module field; an unknown ID or any failure
		/// gives an empty string, not null.
		/// </summary>
		public string getModuleInfo(int serviceId)
		{
			string info = "";

			try
			{
				T_MMS_Module m = (T_MMS_Module)moduleMap[serviceId];

				if(m != null)
				{
					info = string.Format("ModuleID: {0}\r\nServiceID: {1}\r\nModuleName: {2}\r\nFileName: {3}\r\nVersion: {4}\r\nApplianceType: {5}\r\nSchedulerType: {6}\r\nClassName: {7}\r\nDownloadPath: {8}\r\nSHA1digest: {9}\r\nOSID: {10}",
						m.ModuleID, m.ServiceID, m.ModuleName, m.Filename, m.Version, m.ApplianceType, m.SchedulerType, m.Classname, m.DownloadPath, m.SHA1digest, m.OSID);
				}
			}
			catch
			{}

			return info;
		}
	}
}
