/*
 * Writes trace dumps of SOAP payloads (task data, cooked results, asset records and CIM tables) to
 * a soaptrace.log file in a log folder beside the application folder, and defines small result
 * wrappers for SOAP calls. The dumper decides per task whether to write. DumpAll, or a task ID
 * registered through UpdateTaskID, turns dumping on; otherwise dumping stays on only for
 * DumpDataEnabledInSecs after it was last turned on. Every line goes through LogLine, which
 * serializes writers on one lock, timestamps the line and deletes the file once it grows past
 * MAX_SOAPTRACE_SIZE. The result classes pair an error flag and message with an array of returned
 * items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Diagnostics;

namespace dradaria.agent.framework.rpc
{
	public class TaskDataDumper
	{
		private AgentLog _logger;

		private int _dumpDataEnabledInSecs = 30;
		private DateTime _dumpDataStart;
		private bool _dumpDataEnabled;

		private string _soapLogfileName;
		/// <summary>
		/// 10*1024*1000 is 10,240,000 bytes; it is checked only before each write, so the file can
		/// exceed it by one line before being deleted.
		/// </summary>
		public long MAX_SOAPTRACE_SIZE = 10*1024*1000;

		/// <summary>
		/// Serves as a set of traced task IDs; the stored value is never read.
		/// </summary>
		private Hashtable _taskIDTable =  new Hashtable();
		private object _lock = new object();

	    public TaskDataDumper(AgentLog logger)
		{
			_logger = logger;
			DumpAll = false;
		}

		/// <summary>
		/// Adding an ID that is already present, or removing one that is absent, does nothing.
		/// </summary>
		public void UpdateTaskID(string taskID, bool bAdd = true)
		{
			if( !_taskIDTable.ContainsKey(taskID) )
			{
				if( bAdd )
				{
					if( _logger != null && _logger.IsDebugEnabled )
						_logger.DebugFormat("TraceComponent: tracing taskID: {0}", taskID);
					_taskIDTable.Add(taskID, "1");
				}
			}
			else
			{
				if( !bAdd )
				{
					_taskIDTable.Remove(taskID);
				}
			}
		}
        public bool DumpAll { get; set; }

		private bool FindTaskID(string taskID)
		{
			return _taskIDTable.ContainsKey(taskID);
		}

		public int DumpDataEnabledInSecs
		{
			get { return _dumpDataEnabledInSecs; }
			set { _dumpDataEnabledInSecs = value; }
		}

		public bool DumpDataEnabled
		{
			get { return _dumpDataEnabled; }
			set
			{
				_dumpDataEnabled = value;
				if( _dumpDataEnabled )
					_dumpDataStart = DateTime.Now;
			}
		}

		/// <summary>
		/// Each match goes through the setter, which resets the start time, so the window counts
		/// from the last enabling call. Example with 30 seconds: a traced task at 10:00:00 lets
		/// untraced tasks dump until 10:00:30, and the first untraced call after that turns dumping
		/// off. Before any enable, the start time is DateTime.MinValue, so the window has already
		/// expired.
		/// </summary>
		private bool CheckDumpDataEnabled(string taskID)
		{
			if( DumpAll )
			{
				DumpDataEnabled = true;
			}
			else if( _taskIDTable.ContainsKey(taskID) )
			{
				DumpDataEnabled = true;
			}
			else
			{
				TimeSpan ts = new TimeSpan(0, 0, _dumpDataEnabledInSecs);
				if( _dumpDataStart + ts < DateTime.Now )
				{
					DumpDataEnabled = false;
				}
			}

			return DumpDataEnabled;
		}

		/// <summary>
		/// Computed once and cached: for a base directory of C:\agent\bin\ the file is
		/// C:\agent\log\soaptrace.log. The private setter discards its value.
		/// </summary>
		public string SoapLogfileName
		{
			get
			{
				if( _soapLogfileName == null )
				{
					DirectoryInfo current = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
					DirectoryInfo parent = current.Parent;

					_soapLogfileName = Path.Combine( parent.FullName, @"log\soaptrace.log" );
				}

				return _soapLogfileName;
			}
			private set {}
		}

		private void LogLine(string str)
		{
			lock(_lock)
			{
				try
				{
					string logFile = SoapLogfileName;
					// The size check has its own try, so a failure to read or delete the file
					// still lets the line be appended.
					if( File.Exists(logFile) )
					{
						try
						{
							FileInfo info = new FileInfo(logFile);
							if( info.Length > MAX_SOAPTRACE_SIZE )
							{
								if( _logger != null && _logger.IsDebugEnabled )
									_logger.Debug("LogLine: deleting large logfile");
								File.Delete(logFile);
							}
						}
						catch(Exception)  {}
					}
					// AppendText creates the file when it is missing, including right after the
					// size-based delete. If the log folder does not exist, the exception is caught
					// and only reported to the debug log.
					using (StreamWriter w = File.AppendText(logFile))
					{ w.WriteLine( DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff ") + str); }
				}
				catch( Exception e )
				{
					if( _logger != null && _logger.IsDebugEnabled )
						_logger.Debug( "LogLine: exception caught: " + e.Message );
				}
			}
		}

		private void DumpCookedData(serverproxy.T_CookedWithState cookedData)
		{
			// Alignment specifiers pad values to fixed widths, so successive lines form columns:
			// {0,-15} left-aligns in 15 characters and {0,5} right-aligns the state in 5.
			LogLine( "    CookedData: " + string.Format("{0,-15}", cookedData.CookedData) + "  ScanDetail: " + string.Format("{0,-25}", cookedData.ScanDetail) + "  State: " + string.Format("{0,5}", cookedData.State) );
			return;
		}

		private void DumpCookedData(serverproxy.T_Cooked cookedData)
		{
			LogLine( "    CookedData: " + string.Format("{0,-15}", cookedData.CookedData) + "  ScanDetail: " + string.Format("{0,-25}", cookedData.ScanDetail) );

			return;
		}

		private void DumpExtraDetail(serverproxy.T_KeyValuePair extraDetail)
		{
			LogLine( "    extraDetail: " + string.Format("Key:{0,-15}", extraDetail.Key) + "  Value: " + string.Format("{0,-25}", extraDetail.Value) );
			return;
		}

		/// <summary>
		/// Writes the table name, then one row of field names, then one row per record, with each
		/// column left-aligned in 20 characters.
		/// </summary>
		public void DumpCimData(serverproxy.T_CimData cimData)
		{
			if( cimData == null )
				return;  // our end is returning null...

			try
			{
				LogLine( "    cimData: " + cimData.CimTableName );

				StringBuilder sb = new StringBuilder();
				if( cimData.CimFieldNames != null )
				{
					foreach( string f in cimData.CimFieldNames )
					{
						sb.AppendFormat( "{0,-20}", f );
					}
					LogLine( "       name: " + sb );
				}

				if( cimData.CimRecords != null )
				{
					foreach( serverproxy.T_CimRecord record in cimData.CimRecords )
					{
						// The builder is reused, so it is cleared before each record to drop the
						// field-name row or the previous record.
						sb.Clear();
						foreach( string r in record.CimValueFields )
						{
							sb.AppendFormat( "{0,-20}", r );
						}
						LogLine( "      value: " + sb );
					}
				}
			}
			catch( Exception e )
			{
				LogLine( "DumpCimData exception: " + e.Message );
			}
		}

		/// <summary>
		/// For an untraced task, the enable check runs once per element, so output can switch to
		/// "NOT DUMPED" lines midway when the time window expires. An exception skips the remaining
		/// elements and is written to the trace itself.
		/// </summary>
		public void DumpAssetData(string taskID, serverproxy.T_AssetData[] dataArray)
		{
			if (dataArray == null)
			{
				return;
			}
			try
			{
				foreach (serverproxy.T_AssetData data in dataArray)
				{
					if (CheckDumpDataEnabled(taskID))
					{
						LogLine( "DumpAssetData: BEGIN" );

						LogLine( "  " + string.Format("taskID:{0,-15}", taskID) + "  primaryIP: " + string.Format("{0,-25}", data.PrimaryIP) + "  name: " + string.Format("{0,-25}", data.Name) );
						if( data.ExtraDetails != null )
						{
							foreach( serverproxy.T_KeyValuePair eData in data.ExtraDetails )
							{
								DumpExtraDetail( eData );
							}
						}
						if( data.CimData != null )
						{
							foreach( serverproxy.T_CimData cimData in data.CimData )
							{
								DumpCimData( cimData );
							}
						}

						LogLine( "DumpAssetData: END" );
					}
					else
					{
						LogLine("  JobId NOT DUMPED   : " + taskID);
					}
				}
			}
			catch( Exception e )
			{
				LogLine( "DumpAssetData exception: " + e.Message );
			}
		}
		public void DumpData(serverproxy.T_DataWithState[] dataArray)
		{
			if( dataArray == null )
				return;
			
			// log cooked data to soaptrace.log
			try
			{
				foreach (serverproxy.T_DataWithState data in dataArray)
				{
					if( CheckDumpDataEnabled(data.TaskID.ToString()) )
					{
						LogLine( "DumpData: BEGIN" );
						LogLine( "  TaskID   : " + data.TaskID.ToString() );
						LogLine( "  TaskState: " + data.TaskState.ToString() );
						LogLine( "  ScanTime : " + data.LocalScanTime.ToString() );

						foreach (serverproxy.T_CookedWithState cook in data.Cooked)
						{
							// The break ends the loop, so this entry and every cooked entry after
							// it are left out, not only the matching one.
							if( cook.ScanDetail.CompareTo("PATCH_MISSING_COUNT") == 0 )
								break;  // don't log detection result

							DumpCookedData( cook );
						}

						LogLine( "DumpData: END" );
					}
				}
			}
			catch( Exception e )
			{
				LogLine( "DumpDataWithState exception: " + e.Message );
			}
		}

		/// <summary>
		/// Same flow as the overload above, for records without task or item state.
		/// </summary>
		public void DumpData(serverproxy.T_Data[] dataArray)
		{
			if( dataArray == null )
				return;
			
			// log cooked data to soaptrace.log
			try
			{
				foreach (serverproxy.T_Data data in dataArray)
				{
					if( CheckDumpDataEnabled(data.TaskID.ToString()) )
					{
						LogLine( "DumpData: BEGIN" );
						LogLine( "  TaskID   : " + data.TaskID.ToString() );
						LogLine( "  ScanTime : " + data.LocalScanTime.ToString() );

						foreach (serverproxy.T_Cooked cook in data.Cooked)
						{
							if( cook.ScanDetail.CompareTo("PATCH_MISSING_COUNT") == 0 )
								break;  // don't log detection result

							DumpCookedData( cook );
						}

						LogLine( "DumpData: END" );
					}
				}
			}
			catch( Exception e )
			{
				LogLine( "DumpData exception: " + e.Message );
			}
		}

	}

	/// <summary>
	/// Base for SOAP call results. The one-argument constructor keeps the message "success" when
	/// error is false and sets it to "error" when error is true.
	/// </summary>
	public class SoapResult
	{
		bool err = false;
		string msg = "success";

		protected SoapResult (bool error, string message)
		{
			err = error;
			msg = message;
		}
		protected SoapResult (bool error)
		{
			err = error;
			if(err) msg = "error";
		}

		public bool IsError()
		{ return err; }
		public string Message()
		{ return msg; }
	}

	public class RemoteExecutionTaskListResult:SoapResult
	{
		/// <summary>
		/// Starts as an empty array; constructors that take an array replace it with the passed
		/// value as given.
		/// </summary>
		public serverproxy.T_RemoteExecutionTask[] jobs = new serverproxy.T_RemoteExecutionTask[0];

		public RemoteExecutionTaskListResult(bool error):base(error) {}
		public RemoteExecutionTaskListResult(bool error, serverproxy.T_RemoteExecutionTask[] jobs, string message):base(error,message) { this.jobs = jobs; }
		public RemoteExecutionTaskListResult(bool error, serverproxy.T_RemoteExecutionTask[] jobs):base(error) { this.jobs = jobs; }
	}

	public class TaskListResult:SoapResult
	{
		public serverproxy.T_TaskConfig[] cfgArray = new serverproxy.T_TaskConfig[0];

		public TaskListResult(bool error):base(error) {}
		public TaskListResult(bool error, serverproxy.T_TaskConfig[] configs, string message):base(error,message) { cfgArray = configs; }
		public TaskListResult(bool error, serverproxy.T_TaskConfig[] configs):base(error) { cfgArray = configs; }
	}

	public class ManagementTaskListResult:SoapResult
	{
		public serverproxy.T_ManagementTask[] jobs = new serverproxy.T_ManagementTask[0];

		public ManagementTaskListResult(bool error):base(error) {}
		public ManagementTaskListResult(bool error, serverproxy.T_ManagementTask[] jobs, string message):base(error,message) { this.jobs = jobs; }
		public ManagementTaskListResult(bool error, serverproxy.T_ManagementTask[] jobs):base(error) { this.jobs = jobs; }
	}

}
