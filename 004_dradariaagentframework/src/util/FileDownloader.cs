/*
 * Downloads a URL to a local file over HTTP or HTTPS, and builds the URL from the server config
 * when it is given only a path. Every public entry point ends in DownloadFile. It takes one static
 * lock, deletes any existing target, then tries the request once per proxy mode in enum order:
 * agent-configured proxy, system proxy, then no proxy. The first attempt that writes the file ends
 * the loop, and a failed attempt deletes its partial file before the next mode is tried. If no
 * attempt leaves a file, an IOException reaches the caller.
 */
using System;
using System.IO;
using System.Net;

namespace dradaria.agent.framework.util      
{
    public class FileDownloader
    {        
        private static AgentLog Logger=new AgentLog(log4net.LogManager.GetLogger(typeof(FileDownloader)));        
        private const Int32 m_downloadBlockSize = 1024;
        /// <summary>
        /// Shared by every call, so only one download runs at a time across all threads using this
        /// class.
        /// </summary>
        private static object downloadLock = new object();

        /// <summary>
        /// Enum.GetValues returns these in ascending numeric order, so the numbers set the order in
        /// which DownloadFile tries proxy modes. A new member needs a case in CreateProxyFromType.
        /// </summary>
        private enum ProxyType
        {
            Agent = 0,
            System = 1,
            Bypass = 2
        }
        

        /// <summary>
        /// Download file from the server using normal AMP file server protocol and server connection informations
        /// such as Protocal, Serverip ande Port from general server config file. 
        /// Example:http://x.x.x.x:80/download/tmp/xxxx.rsname
        /// </summary>
        /// <param name="url">file name</param>
        /// <param name="localFileName">local file name</param>
        public static void DownloadFromServer(string url, string localFileName)
        {
            string requestUri = "";  
            // Absolute http(s) URLs are used unchanged; anything else is treated as a path on the
            // configured server.
            if (url.StartsWith("https://") || url.StartsWith("http://"))
                requestUri = url;
            else {
                url = url.Replace('\\', '/');
                if (!url.StartsWith("/")) url = "/" + url;
                if (String.Compare(ServerConfig.Instance.Protocol, "https", true) == 0)
                    requestUri = "https://";
                else
                    requestUri = "http://";
                requestUri += ServerConfig.Instance.ServerIP + ":" + ServerConfig.Instance.Port + url;
            }

            Download(requestUri, localFileName);
        }

        public static void Download(string uri, string localFileName)
        {
            Download(uri, localFileName, false);
        }       

        public static void Download(string uri, string localFileName, bool noCaching)
        {
            DownloadFile(uri, localFileName, noCaching);
        }       
        
        private static void DownloadFile(string uri, string localFileName, bool noCaching)
        {
            Logger.DebugFormat("DownloadFile => uri:{0} localFilename:{1} caching:{2}", uri, localFileName, noCaching);

            try {
                lock(downloadLock) {
                    Utility.CreateDirectoriesAsNeeded(localFileName);

                    // clean up existing file first if it exists
                    try {
                        // The only success check after the loop is File.Exists, so a file left by
                        // an earlier run would look like a fresh download; a failed delete aborts
                        // the whole call.
                        if (File.Exists(localFileName)) {
                            File.Delete(localFileName);
                        }
                    } catch (Exception ex) {
                        Logger.ErrorFormat("DownloadFile => exception caught deleting existing file: {0}", ex.Message);
                        throw;                        
                    }
                 
                    // Each iteration builds a fresh request with a different proxy, and exceptions
                    // are caught per attempt so the loop moves on to the next mode.
                    foreach (ProxyType proxyType in Enum.GetValues(typeof(ProxyType))) {
                        Logger.DebugFormat("DownloadFile => using proxy type[{0}]", proxyType.ToString());
                        Stream responseStream = null;
                        Byte[] dataBuffer = new Byte[m_downloadBlockSize];
                        try {
                            HttpWebRequest webRequest = CreateHttpWebRequest(uri, noCaching, proxyType);
                            responseStream = webRequest.GetResponse().GetResponseStream();
                          
                            int numBytesRead;
                            // FileMode.Create truncates anything a previous attempt left, and the
                            // loop copies the response in blocks until Read returns 0.
                            using (FileStream fs = File.Open(localFileName, FileMode.Create, FileAccess.Write)) {
                                while ((numBytesRead = responseStream.Read(dataBuffer, 0, m_downloadBlockSize)) > 0) {
                                    fs.Write(dataBuffer, 0, numBytesRead);
                                }
                            }

                            // Check
                            if (File.Exists(localFileName)) {
                                FileInfo fileInfo = new FileInfo(localFileName);
                                Logger.InfoFormat("DownloadFile => downloaded: [{0}] size: {1} bytes", localFileName, fileInfo.Length);                            
                                // Stop at the first successful write so the remaining proxy modes
                                // are never contacted.
                                break;
                            }
                        } catch (Exception ex) {
                            Logger.ErrorFormat("DownloadFile => exception caught: {0}", ex.Message);
                            // Remove a partly written file so the check after the loop does not
                            // count it as a success.
                            if (File.Exists(localFileName)) File.Delete(localFileName);
                        } finally {
                            // Runs on success and failure alike, so the response stream is
                            // released before the next attempt or after the break; a failure here
                            // is only logged.
                            try {
                                if (responseStream != null) {
                                    responseStream.Close();
                                    responseStream.Dispose();
                                    responseStream = null;
                                }
                            } catch (Exception ex) {
                                Logger.ErrorFormat("DownloadFile => exception caught cleaning up: {0}", ex.Message);
                            }
                        }
                    }

                    // Reached after a break or after every proxy mode failed, so a missing file
                    // means all attempts failed.
                    if (!File.Exists(localFileName)) {
                        Logger.ErrorFormat("DownloadFile => failed downloading file: {0}", uri);                          
                        throw new IOException("Failed downloading file: " + uri);
                    } else {
                        Logger.TraceFormat("DownloadFile => download done: uri:{0} file:{1}", uri, localFileName);
                    }
                }
            } catch (Exception ex) {
                Logger.ErrorFormat("DownloadFile => unexpected exception caught: {0}", ex.Message);
                // Rethrows after logging, so callers see the original exception, including the
                // IOException above.
                throw;
            }          
        }
       
       
        /// <summary>
        /// The request carries the process's default credentials, and noCaching makes it neither
        /// read from nor store into the HTTP cache.
        /// </summary>
        private static HttpWebRequest CreateHttpWebRequest(string uri, bool noCaching, ProxyType proxyType)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.Credentials = CredentialCache.DefaultCredentials;
            if (noCaching) {
                Logger.Warn("CreateHttpWebRequest => Caching of content is being disabled for this request.");
                webRequest.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
            }            
            webRequest.Proxy = CreateProxyFromType(proxyType);
            DumpProxyInfo(webRequest);
            return webRequest;
        }

        /// <summary>
        /// A WebProxy with no address sends the request directly to the server.
        /// </summary>
        private static IWebProxy CreateBypassProxy()
        {    
            return new WebProxy {Credentials = CredentialCache.DefaultCredentials};
        }


        private static IWebProxy CreateSystemProxy()
        {       
            IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
            systemProxy.Credentials = CredentialCache.DefaultCredentials;
            return systemProxy;
        }


        private static IWebProxy CreateAgentProxy()
        {            
            IWebProxy agentProxy = null;
            IWebProxy systemProxy = CreateSystemProxy();
            string proxyServerName = ServerConfig.Instance.Proxy;
            proxyServerName = proxyServerName == null ? null : proxyServerName.Trim();
            if (String.IsNullOrEmpty(proxyServerName) || proxyServerName.Length == 0) {
                Logger.Info("No proxy set in agent config, switching to system proxy.");
                return systemProxy;
            } else if (!proxyServerName.StartsWith("http://", true, null)) {
                proxyServerName = "http://" + proxyServerName;
            }
            try {
                agentProxy = new WebProxy(new Uri(proxyServerName), false);
                string proxyUser = ServerConfig.Instance.ProxyUserName;
                string proxyPassword = ServerConfig.Instance.ProxyPassword;
                if (!String.IsNullOrEmpty(proxyUser)) {
                    string[] parts = proxyUser.Split('\\');
                    if (parts.Length > 0) {
                        ICredentials credentials = new NetworkCredential(parts.Length == 2 ? parts[1] : parts[0], proxyPassword, parts.Length == 2 ? parts[0] : "");
                        agentProxy.Credentials = credentials;
                    }
                }
            } catch (Exception ex) {                   
                Logger.Error("Failed to set agent config web proxy server, switching to system proxy. ", ex);
            }

            return agentProxy;
        }   
        
        private static IWebProxy CreateProxyFromType(ProxyType proxyType)
        {
            switch (proxyType) {
                case ProxyType.Agent:
                    return CreateAgentProxy();
                case ProxyType.System:
                    return CreateSystemProxy();
                case ProxyType.Bypass:
                    return CreateBypassProxy();
                default:
                    throw new NotImplementedException("Not implemented proxy type: "+proxyType);
            }
        }


        /// <summary>
        /// Logs the proxy host and port the request would use and whether it is bypassed; errors
        /// while querying are logged only at debug level so they never stop the download.
        /// </summary>
        private static void DumpProxyInfo(HttpWebRequest webRequest)
        {
            if (webRequest != null) {
                try {
                    if (webRequest.Proxy != null) {
                        Logger.DebugFormat("DumpProxyInfo => webRequest proxy: proxy:{0}:{1} isByPassed:{2}", webRequest.Proxy.GetProxy(webRequest.RequestUri).DnsSafeHost, webRequest.Proxy.GetProxy(webRequest.RequestUri).Port, webRequest.Proxy.IsBypassed(webRequest.RequestUri));
                    } else {
                        Logger.DebugFormat("DumpProxyInfo => no proxy defined");
                    }
                } catch (Exception ex) {
                    Logger.DebugFormat("DumpProxyInfo => exception caught: {0}", ex.Message);
                } 
            }
        }      
       
    }
}
