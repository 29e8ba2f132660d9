using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using dradaria.agent.framework.util;
using System.Reflection;
using dradaria.agent.framework.Communication.DataStructures;

namespace dradaria.agent.framework.Communication.APC.ClientSide
{
	/// <summary>
	/// Attempts communication with a remote Probe Repository using
	/// remoting over TCP.
	/// </summary>
	public class ProbeRepositoryContractRemotingAdapter : IDisposable
	{
		/// <summary>
		/// One shared instance owns a single remoting app domain and endpoint. All remote calls are
		/// serialized through endpointLock.
		/// </summary>
		static private AgentLog logger = new AgentLog(log4net.LogManager.GetLogger(typeof(ProbeRepositoryContractRemotingAdapter)), null, null);

		private delegate TResult ExecuteRemotingCall<TResult>(ProbeRepositoryEndpoint endpoint, Object[] args);
		private static readonly ProbeRepositoryContractRemotingAdapter instance = new ProbeRepositoryContractRemotingAdapter();
		/// <summary>
		/// Each request asks for 256 KB. MAX_WAIT_SECONDS caps the total wait per block at 30
		/// minutes. BLOCK_RETRY is both the attempt count per block and the seconds added to the
		/// wait count per socket retry.
		/// </summary>
		private const int BLOCK_SIZE = 256 * 1024;
		private const int MAX_WAIT_SECONDS = 30 * 60;
		private const int BLOCK_RETRY = 30;
		protected bool disposed = false;

        public static ProbeRepositoryContractRemotingAdapter Instance
        {
            get { return instance; }
        }

        public bool Disposed
        {
            get { return disposed; }
        }

        private dradaria.agent.framework.util.AppDomainFactory.IAppDomainHandle tcpRemotingAppDomainHandle;
		private ProbeRepositoryEndpoint currentEndpoint;
		private object endpointLock = new object();

        /// <summary>
        /// Hit count
        /// </summary>
        private static int hitcount = 0;
		
        /// <summary>
        /// Constructor
        /// </summary>
        private ProbeRepositoryContractRemotingAdapter()
        {
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ProbeRepositoryContractRemotingAdapter()
        {
			Dispose(false);
        }

		/// <summary>
		/// Public dispose method
		/// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clean up resources
        /// </summary>
        /// <param name="disposing"></param>
        void Dispose(bool disposing)
        {
            // With disposing false, only the flag is set. The finalizer never unloads the app
            // domain.
            if (!disposed)
            {
                if (disposing)
                {
                    CleanUp();

                    GC.SuppressFinalize(this);
                }

                disposed = true;
            }
        }

		/// <summary>
		/// Clean up resources
		/// </summary>
		private void CleanUp()
		{
			if (currentEndpoint != null)
			{
				if (tcpRemotingAppDomainHandle != null && !tcpRemotingAppDomainHandle.IsUnloaded())
				{
					tcpRemotingAppDomainHandle.Unload();
					tcpRemotingAppDomainHandle = null;
				}
				currentEndpoint = null;
			}
		}

        /// <summary>
        /// Goes through the endpoint fallover in Generic, so the current endpoint in config is
        /// updated and saved.
        /// </summary>
        public string TestMultipleProbeReposStuff()
        {
			ExecuteRemotingCall<String> call = TestMultipleProbeReposStuff;

			return Generic<String>(call, null);
        }

        private string TestMultipleProbeReposStuff(ProbeRepositoryEndpoint endpoint, Object[] args)
        {
            if (hitcount == 0)
            {
                hitcount++;
                throw new Exception("Test exception.");
            }
            return "Test"; 
        }

        /// <summary>
        /// Get a test message from the Probe
        /// </summary>
        /// <returns></returns>
        public String GetServerMessage()
        {
            try
            {
                if (logger.IsWarnEnabled) logger.Warn("GetServerMessage - start");
            
                if (disposed)
                {
                    throw new ObjectDisposedException("ProbeRepositoryContractRemotingAdapter");
                }

				ExecuteRemotingCall<String> call = DoGetServerMessage;

				return Generic<String>(call, null);
            }
            finally
            {
                if (logger.IsWarnEnabled) logger.Warn("GetServerMessage - begin");
            }
        }

		/// <summary>
		/// InitializeRemotingChannel runs inside the lock, which it takes itself as well, so no
		/// other thread can switch the endpoint before the call. Monitor allows the reentry.
		/// </summary>
		public bool TestProbe(ProbeRepositoryEndpoint endpoint, out TimeSpan elapsed)
		{
			lock (endpointLock)
			{
				InitializeRemotingChannel(endpoint);
				// Log test start
				if (logger.IsInfoEnabled) logger.InfoFormat("Testing {0}", endpoint.ToString());

				DateTime startTime = DateTime.Now;
				bool result = false;

				try
				{
					try
					{
						// Component test, return test sucessful if component found
						tcpRemotingAppDomainHandle.Execute<string>("GetServerMessage", endpoint.Host, endpoint.Port, APCRemotingChannel.Instance.ContractName);
						result = true;
					}
					catch(TargetInvocationException ex)
					{
						// Remote exceptions arrive wrapped in TargetInvocationException.
						// Unwrapping lets the typed catches below see the real exception.
						if(ex.InnerException != null)
							throw (ex.InnerException);
						else
							throw (ex);
					}
				}
				catch (ConnectionLimitReachedException)
				{
					// A probe at its connection limit is alive, so it passes. Moving the start
					// back 30 seconds lengthens the measured time, so a busy probe ranks behind
					// one that answered.
					startTime = startTime.Subtract(new TimeSpan(0, 0, BLOCK_RETRY));
					result = true; // count a maxing connection as a pass.
				}
				catch (Exception ex)
				{
					// Log test failure
					if (logger.IsInfoEnabled) logger.InfoFormat("Test failed: " + ex.ToString());
				}

				elapsed = DateTime.Now.Subtract(startTime);

				// Log test completion
				if (logger.IsInfoEnabled) logger.InfoFormat("Test took: " + elapsed.ToString());
				// Return test results
				if (logger.IsInfoEnabled) logger.InfoFormat("Test result: " + result.ToString());

				return result;
			}
		}

        private string DoGetServerMessage(ProbeRepositoryEndpoint endpoint, Object[] args)
        {
            try
            {
                lock (endpointLock)
                {
                    InitializeRemotingChannel(endpoint);
					// Component test, return test sucessful if component found
					string ret = tcpRemotingAppDomainHandle.Execute<string>("GetServerMessage", endpoint.Host, endpoint.Port, APCRemotingChannel.Instance.ContractName);
					return ret;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

		/// <summary>
		/// Retries only WSAETIMEDOUT (10060), at most three attempts, rebuilding the channel with a
		/// 30 second pause between them. Any other socket error, or the third timeout, is rethrown.
		/// </summary>
		public bool DeleteRepositoryResource(ProbeRepositoryEndpoint endpoint, FileDescription fileDescription)
		{
			lock (endpointLock)
			{
				InitializeRemotingChannel(endpoint);
				// Log request
				if (logger.IsInfoEnabled) 
					logger.InfoFormat("Deleting {0} from {1}", fileDescription.ResourcePath, endpoint.ToString());

				bool result = false;
				int retryCounter = 0;
				do
				{
					try
					{
						try
						{
							// Delete resource
							result = tcpRemotingAppDomainHandle.Execute<bool>("DeleteRepositoryResource", endpoint.Host, endpoint.Port, APCRemotingChannel.Instance.ContractName, fileDescription);
							// Leaves the retry loop whether the probe returned true or false; only
							// timeouts repeat.
							break;
						}
						catch (TargetInvocationException ex)
						{
							if (ex.InnerException != null)
								throw (ex.InnerException);
							else
								throw (ex);
						}
					}
					catch (System.Net.Sockets.SocketException ex)
					{
						if (ex.ErrorCode == 10060)
						{
							retryCounter = retryCounter + 1;
							if (retryCounter == 3)
							{
								throw;
							}
							FinalizeRemotingChannel();
							if (logger.IsInfoEnabled) logger.Info("Connection timed out, retrying in 30 seconds");
							Thread.Sleep(30 * 1000);
							InitializeRemotingChannel(endpoint);
							continue;
						}
						else
						{
							throw;
						}	
					}
				}
				while (true);
				
				// Log result
				if (logger.IsInfoEnabled) logger.InfoFormat("Delete result: " + result.ToString());
				return result;
			}
		}

		/// <summary>
		/// Download download information from the server
		/// </summary>
		/// <param name="endpoint">Server endpoint to connect to</param>
		/// <param name="fileDescription">Repository resource to download</param>
		/// <param name="localPath">Full path to target file</param>
		/// <returns>True if succesful, false if not</returns>
		public bool GetRepositoryResourceDownloadInfo(ProbeRepositoryEndpoint endpoint, FileDescription fileDescription, string localPath, Func<bool> validate)
		{
			return GetRepositoryResourceDownloadInfo(endpoint, fileDescription, localPath, validate, null);
		}

        public bool GetRepositoryResourceDownloadInfo(ProbeRepositoryEndpoint endpoint, FileDescription fileDescription, string localPath, Func<bool> validate, string criticalThreadName)
        {
            return GetRepositoryResourceDownloadInfo(endpoint, fileDescription, localPath, validate, criticalThreadName, DownloadResource.SIS);
        }

		/// <summary>
		/// Download a file from the agents probe
		/// </summary>
		/// <param name="endpoint">Endpoint to connect to</param>
		/// <param name="fileDescription">Repository description of the file</param>
		/// <param name="localPath">Full path to download to</param>
		/// <param name="validate">Function to validate the output of the download process</param>
		/// <param name="criticalThreadName">Name of thread for critical threads monitoring</param>
		/// <returns>True if succesful, false if not</returns>
		public bool GetRepositoryResourceDownloadInfo(ProbeRepositoryEndpoint endpoint, FileDescription fileDescription, string localPath, Func<bool> validate, string criticalThreadName, DownloadResource downloadResource)
		{
			// Downloads the file in fixed blocks into localPath, and checks size and checksum plus
			// the optional validate callback. A file that fails the checks is deleted and the
			// whole download runs once more. Exceptions are logged and rethrown, not retried.
			bool returnValue = false;
			lock (endpointLock)
			{
				InitializeRemotingChannel(endpoint);
				// Log request
				if (logger.IsInfoEnabled)
				{
					logger.InfoFormat("GetRepositoryResourceDownloadInfo: Source:{0}:{1} target:{2} thread name:{3}",
						endpoint.ToString(), fileDescription.ResourcePath, localPath, string.IsNullOrEmpty(criticalThreadName) ? "NULL" : criticalThreadName);
				}

				// Create the local path if needed
				Utility.CreateDirectoriesAsNeeded(localPath);

				// Calculate blocks
				int blocks = 0;
				int lastBlockSize = 0;
				// An empty file still makes one request, with blockSize 0.
				if (fileDescription.Size == 0)
				{
					blocks = 1;
				}
				else
				{
					// A 600 KB (614400 byte) file gives 2 full blocks and a 90 KB (92160 byte)
					// last block, so 3 blocks. The cast to int limits sizes to under 2 GB.
					blocks = (int)fileDescription.Size / BLOCK_SIZE;

					lastBlockSize = (int)fileDescription.Size % BLOCK_SIZE;
					if (lastBlockSize == 0)
					{
						lastBlockSize = BLOCK_SIZE;
					}
					else
					{
						blocks++;
					}
				}

				if (logger.IsInfoEnabled)
				{
					logger.InfoFormat("File:{0} is {1} bytes long split into {2} block(s)", fileDescription.LocalPath, fileDescription.Size, blocks);
				}

				// Two passes in total; it drops only when a finished download fails validation.
				int downloadMaxRetry = 2;
				do
				{
					// Delete the local file if exists so that we don't have any previously cached contents
					if (File.Exists(localPath))
					{
						File.Delete(localPath);
					}

					try
					{
						// Create the local file we will download into
						FileInfo localFileInfo = new FileInfo(localPath);
						using (FileStream outStream = new FileStream(localFileInfo.FullName, FileMode.Create))
						{
							for (int currentBlock = 0; currentBlock < blocks; currentBlock++)
							{
								// Ping thread that tracks critical threads
								if (!string.IsNullOrEmpty(criticalThreadName))
								{
									// Pings per block so a long download is not treated as a hung
									// critical thread.
									CriticalThreads.Instance.Ping(criticalThreadName);
								}

								if (logger.IsDebugEnabled) logger.DebugFormat("Downloading block #{0}", (currentBlock + 1).ToString());
								// Calculate current offset and block size
								int offset = currentBlock * BLOCK_SIZE;
								int blockSize = BLOCK_SIZE;
								if ((currentBlock + 1) == blocks)
								{
									blockSize = lastBlockSize;
								}

								// Ask for block
								byte[] block = null;
								int elapsed = 0;
								// The wait counter is per block. Queued or downloading replies
								// each add 120 seconds, socket retries add 30, and
								// connection-limit waits add nothing.
								for (int retry = 0; retry < BLOCK_RETRY; retry++)
								{
									try
									{
										try
										{
											RepositoryResourceDownloadInfo info = default(RepositoryResourceDownloadInfo);
											// Download current block
											if (downloadResource == DownloadResource.SIS)
											{
												info = tcpRemotingAppDomainHandle.Execute<RepositoryResourceDownloadInfo>("GetRepositoryResourceDownloadInfo", endpoint.Host, endpoint.Port, APCRemotingChannel.Instance.ContractName, fileDescription, offset, blockSize);
											}
											else if (downloadResource == DownloadResource.Agent)
											{
												info = tcpRemotingAppDomainHandle.Execute<RepositoryResourceDownloadInfo>("GetQuavoTiaResourceDownloadInfo", endpoint.Host, endpoint.Port, APCRemotingChannel.Instance.ContractName, fileDescription, offset, blockSize);
											}
											else
											{
												info = tcpRemotingAppDomainHandle.Execute<RepositoryResourceDownloadInfo>("GetRepositoryResourceDownloadInfoThirdPartySIS", endpoint.Host, endpoint.Port, APCRemotingChannel.Instance.ContractName, fileDescription, offset, blockSize);
											}

											block = info.Block;
											switch (info.Status)
											{
												case DownloadStatus.Completed:
													// A completed reply must carry data. For an empty
													// file this null check or the length check below
													// throws, so a zero-size file cannot be downloaded.
													if (block == null)
													{
														if (logger.IsInfoEnabled) logger.Info("Returned block is null");
														throw new Exception("Invalid returned block");
													}
													break;
												// The probe may still be fetching the file upstream.
												// Waiting uses up a retry, and after 15 waits the
												// 30-minute cap is reached.
												case DownloadStatus.Downloading:
													if (elapsed >= MAX_WAIT_SECONDS)
													{
														throw new Exception("Maximum wait time reached");
													}
													if (logger.IsInfoEnabled) logger.Info("Probe is currently downloading this file, waiting 2 minutes");
													elapsed += 2 * 60;
													Thread.Sleep(2 * 60 * 1000);
													continue;
												case DownloadStatus.Queued:
													if (elapsed >= MAX_WAIT_SECONDS)
													{
														throw new Exception("Maximum wait time reached");
													}
													if (logger.IsInfoEnabled) logger.Info("Download is queued on the probe, waiting 2 minutes");
													elapsed += 2 * 60;
													Thread.Sleep(2 * 60 * 1000);
													continue;
												case DownloadStatus.Failed:
													if (logger.IsInfoEnabled) logger.Info("Download status is Failed");
													throw new Exception("Download status is Failed");
												case DownloadStatus.Unknown:
													if (logger.IsInfoEnabled) logger.Info("Download status is Unknown");
													throw new Exception("Download status is Unknown");
											}
											// Block downloaded and ready, exit retry loop
											break;
										}
										catch (TargetInvocationException ex)
										{
											if (ex.InnerException != null)
												throw (ex.InnerException);
											else
												throw (ex);
										}
									}
									catch (System.Net.Sockets.SocketException ex)
									{
										// Remake connection
										FinalizeRemotingChannel();

										// Check if block index is zero - if so, we didn't get a chance to connect
										if (currentBlock == 0)
										{
											if (logger.IsInfoEnabled) logger.Info("Unable to connect to probe: " + ex);
											throw new Exception("Unable to connect to probe");
										}
										else
										{
											if (elapsed >= MAX_WAIT_SECONDS)
											{
												throw new Exception("Maximum wait time reached");
											}
											if (logger.IsInfoEnabled) logger.Info("Connection timed out, retrying in 30 seconds");
											elapsed += BLOCK_RETRY;
											Thread.Sleep(30 * 1000);
											InitializeRemotingChannel(endpoint);
										}
									}
									catch (ConnectionLimitReachedException)
									{
										// Check if block index is zero - if so, we didn't get a chance to connect
										if (currentBlock == 0)
										{
											if (logger.IsInfoEnabled) logger.Info("Unable to connect to probe, connection limit reached");
											throw new Exception("Unable to connect to probe, connection limit reached");
										}
										else
										{
											// Sleeps 20 to 39 seconds. The random spread keeps
											// agents from retrying in step against the same limit.
											Random random = new Random();
											int secondsToSleepFor = random.Next(20) + 20;
											if (logger.IsInfoEnabled) logger.InfoFormat("Connection limit reached on probe, waiting {0} seconds", secondsToSleepFor.ToString());
											secondsToSleepFor *= 1000;
											Thread.Sleep(secondsToSleepFor);
										}
									}
								}

								// Reached after BLOCK_RETRY attempts with no usable block, or
								// after a block arrived empty.
								if (block != null && block.Length > 0)
								{
									// Block ready, write block out
									if (logger.IsInfoEnabled)
									{
										logger.InfoFormat("Downloaded block is {0} bytes long", block.Length);
									}
									outStream.Write(block, 0, block.Length);
								}
								else
								{
									if (logger.IsInfoEnabled) logger.Info("Unable to download block from probe");
									throw new Exception("Unable to download block from probe");
								}
							}
							// Commit all changes
							outStream.Flush();
						}

						// Success !!
						if (logger.IsInfoEnabled) logger.InfoFormat("Download of {0} completed", localPath);
						// The stream is closed before this check, so the hash covers the fully
						// flushed file.
						returnValue = fileDescription.IsFileValid(localPath);

						if (returnValue && validate != null)
						{
							returnValue = validate();
						}

						if (logger.IsInfoEnabled) logger.InfoFormat("File:{0} isValid:{1}", localPath, returnValue);

						if (returnValue == false)
						{
							if (File.Exists(localPath))
							{
								File.Delete(localPath);
							}
						}
					}
					catch (Exception ex)
					{
						if (logger.IsErrorEnabled) logger.ErrorFormat("Exception during download: {0}" + ex.ToString());
						throw;
					}

					downloadMaxRetry--;
				} while ((returnValue == false) && (downloadMaxRetry > 0));                
			}

			return returnValue;
		}

		/// <summary>
		/// Helper method for taking a delegate for the operation against a specific endpoint specified by the current endpoints held on the appliance.
		/// Executes the delegates operation against each probe in order until the first one comes back alive.
		/// </summary>
		/// <typeparam name="TResult">The delegates return type.</typeparam>
		/// <param name="remotingCall">The delegate for remoting against an endpoint.</param>
		/// <returns>Local return used to pass on the delegates runtime return to the caller of this helper</returns>
		private static TResult Generic<TResult>(ExecuteRemotingCall<TResult> remotingCall, object[] args)
		{
			// On success, the endpoint that answered becomes the current one and the config is
			// saved. When none answer, or none are configured, NoProbeRepositoryAvailableException
			// is thrown.
			ProbeRepositoryEndpointList endpoints = ApplianceConfig.Instance.ProbeRepositoryEndpoints;
			if (endpoints != null && endpoints.Count > 0)
			{
				ProbeRepositoryEndpoint usedEndpoint;
				TResult remotingResult = Generic<TResult>(endpoints.ToArray(), out usedEndpoint, remotingCall, args);

				if (usedEndpoint == null)
				{
					if(logger.IsInfoEnabled) logger.Info("endpointUsed is null - no endpoint worked.");

					throw new NoProbeRepositoryAvailableException("No ProbeRepositoryEndpoints are responding.");
				}

				if (logger.IsDebugEnabled) logger.DebugFormat("Used endpoint is {0}, {1}", usedEndpoint.Host, usedEndpoint.Port);

				ApplianceConfig.Instance.ProbeRepositoryEndpoints.SetCurrentEndpoint(
				   usedEndpoint
				);
				ApplianceConfig.Instance.Save();

				return remotingResult;
			}
			else
			{
				throw new NoProbeRepositoryAvailableException("No ProbeRepositoryEndpoints exist in the ProbeRepositoriesConfig.");
			}
		}

		/// <summary>
		/// Helper method for taking a delegate for the operation against a given set of endpoints.
		/// Executes the delegates operation against each probe in order until the first one comes back alive.
		/// </summary>
		/// <typeparam name="TResult">The delegates return type.</typeparam>
		/// <param name="endpoints">A set of endpoints to try the operation against.</param>
		/// <param name="endpointUsed">(out)An reference to the endpoint used to get back a successful response from a remote probe</param>
		/// <param name="remotingCall">The delegate for remoting against an endpoint.</param>
		/// <returns>Local return used to pass on the delegates runtime return to the caller of this helper</returns>
		private static TResult Generic<TResult>(IEnumerable<ProbeRepositoryEndpoint> endpoints, out ProbeRepositoryEndpoint endpointUsed, ExecuteRemotingCall<TResult> remotingCall, object[] args)
		{
			// Every exception is swallowed per endpoint. A null endpointUsed, not the result,
			// signals that all endpoints failed.
			foreach (ProbeRepositoryEndpoint endpoint in endpoints)
			{
				try
				{
					TResult localReturn = Generic<TResult>(endpoint, remotingCall, args);
					endpointUsed = endpoint;
					return localReturn;
				}
				catch (Exception ex)
				{
					if (logger.IsWarnEnabled) logger.WarnFormat("Failed trying endpoint {0}: Exception: {1}", endpoint.ToString(), ex.Message);
				}
			}
			endpointUsed = null;
			return default(TResult);
		}

		/// <summary>
		/// Helper to encapsulate the basic try catch of the external call to centralize where it occurs
		/// Calls the delegates remoting operation method against a single endpoint.
		/// </summary>
		/// <typeparam name="TResult">Return type of the delegates operation</typeparam>
		/// <param name="endpoint">The endpoint of the probe to connect to</param>
		/// <param name="remotingCall">(delegate)The operation to perform against the remote endpoint</param>
		/// <returns>(local return) the result of the delegate operation.</returns>
		private static TResult Generic<TResult>(ProbeRepositoryEndpoint endpoint, ExecuteRemotingCall<TResult> remotingCall, object[] args)
		{
			return remotingCall(endpoint, args);
		}
		
		/// <summary>
		/// Initialize a remotinc channel to the specified endpoint
		/// </summary>
		/// <param name="endpoint"></param>
		private void InitializeRemotingChannel(ProbeRepositoryEndpoint endpoint)
		{
			// Switching to a different endpoint instance unloads the old domain first. Endpoints
			// are compared by reference, not by host and port.
			lock (endpointLock)
			{
				if (endpoint == null)
				{
					throw new ArgumentNullException("endpoint");
				}

				// If it's not closed and is a new endpoint, close it.
				if (currentEndpoint != null && !object.ReferenceEquals(endpoint,currentEndpoint))
				{
					FinalizeRemotingChannel();
				}

				if (currentEndpoint == null)
				{
					currentEndpoint = endpoint;

					// Load app domain handle if needed
					if (tcpRemotingAppDomainHandle == null || tcpRemotingAppDomainHandle.IsUnloaded())
					{
						Type type = typeof(ProbeRepositoryClientCalls);
						tcpRemotingAppDomainHandle = AppDomainFactory.LoadInNewDomain(Utility.GetDllPath(type), type.FullName);
					}
					// Configures the channel's port, timeout and key inside the isolated domain
					// before any call.
					tcpRemotingAppDomainHandle.Execute("AllowBranovikChannel", currentEndpoint.Port, APCRemotingChannel.Instance.TimeoutMS, currentEndpoint.AuthenticationKey ?? String.Empty);
				}
			}
		}

		/// <summary>
		/// Finalize opened remoting channel
		/// </summary>
		private void FinalizeRemotingChannel()
		{
			lock (endpointLock)
			{
				// Make sure a channel is open
				if (currentEndpoint != null)
				{
					// Get rid of app domain handle
					if (tcpRemotingAppDomainHandle != null && !tcpRemotingAppDomainHandle.IsUnloaded())
					{
						// Waits up to two minutes for the unload. On failure it throws with the
						// handle and endpoint still set, so the next initialize retries the
						// unload.
						bool unloaded = tcpRemotingAppDomainHandle.Unload(2 * 60 * 1000);
						if (!unloaded)
						{
							throw new Exception("Unable to finalize remoting channel");
						}
						tcpRemotingAppDomainHandle = null;
					}
					currentEndpoint = null;
				}
			}
		}
	}
}
