/*
 * Writes XMPP request/reply pairs to XMPPRequestResponse.log in the log folder through a
 * background thread. Log queues each pair under qLock and pulses, and the Write thread, started by
 * the singleton's constructor, drains the queue one entry at a time until the agent status is
 * Stop. Once the file exceeds size bytes it is renamed with a time suffix and gzipped on the
 * thread pool. The Main method in the backup_decoding region is a separate offline tool that
 * rewrites the log with its Base64 payloads decoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;



using dradaria.agent.framework.rpc;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.xmpp
{
    class XMPPPacketLogger
    {
        /// <summary>
        /// Null until SetLogger is called. While it is null, Log drops every entry, and Write and
        /// Compress report nothing.
        /// </summary>
        private AgentLog logger;
        public static readonly XMPPPacketLogger Instance = new XMPPPacketLogger();
        private static String requestResponseLog;
        /// <summary>
        /// Rollover threshold in bytes: 10485760 is 10 × 1024 × 1024, i.e. 10 MiB.
        /// </summary>
        private int size = 10485760;

        Thread logThread;        

        private static object qLock = new object();
        Queue<string> logQueue = new Queue<string>();

        private string pattern = "yyyy-MM-dd HH:mm:ss";

        private XMPPPacketLogger() {
            try
            {
                requestResponseLog = Path.Combine(dradaria.agent.framework.util.Utility.GetLogFolder(), "XMPPRequestResponse.log");
                File.AppendAllText(requestResponseLog, DateTime.Now.ToString());
                logThread = new Thread(new ThreadStart(Write));
                // A new Thread is a foreground thread by default, so this one lives until Write
                // leaves its loop.
                logThread.Start();
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.WarnFormat("Error:{0}", e.Message);
                }
            }
        }

        public void SetLogger(AgentLog log)
        {
            logger = log;
        }

        /// <summary>
        /// Queues nothing unless a logger with debug enabled is set. The pair is joined with '|' so
        /// Write can split it back into a request line and a reply line, and Pulse wakes Write if
        /// it is waiting.
        /// </summary>
        public void Log(string request, string response)
        {
            if (logger != null && logger.IsDebugEnabled)
            {
                lock (qLock)
                {
                    logQueue.Enqueue(String.Format("Request:{0}|Reply:{1}", request, response));
                    Monitor.Pulse(qLock);
                }
            }
        }

        /// <summary>
        /// Single consumer of logQueue. Each pass checks for agent stop, waits up to a second when
        /// the queue is empty, then takes one entry, rolls the file over if needed and appends two
        /// timestamped lines. Because only this thread dequeues, the queue cannot empty between the
        /// count check and the Dequeue in the next lock.
        /// </summary>
        private void Write()
        {
            while (true)
            {
                String logObj;
                
                lock (qLock)
                {
                    // Stop is checked each time the thread wakes, at the latest a second after
                    // the agent stops.
                    if (StatusMachine.Instance.Status == AgentStatus.Stop)
                    {
                        if (logger != null)
                        {
                            logger.InfoFormat("Stopping XMPP PacketLogger - Agent Stop is being called.");
                        }
                        // Entries still queued at stop are dropped, not written.
                        logQueue.Clear(); // clear queue
                        break;
                    }
                    if (logQueue.Count == 0)
                    {
                        Monitor.Wait(qLock, 1000);
                        continue;
                    }
                }


                try
                {
                    lock (qLock)
                    {
                        logObj = logQueue.Dequeue();
                    }
                }
                catch (Exception e)
                {
                    if (logger != null)
                    {
                        logger.WarnFormat("Error:{0}", e.Message);
                    }
                    continue;
                }

                try
                {
                    FileInfo fi = new FileInfo(requestResponseLog);
                    // The size check comes before this entry is written, so the file can end up
                    // larger than size by the last entry written before it.
                    if (fi.Length > size)
                    {
                        if (logger != null)
                        {
                            logger.DebugFormat("Zipping file: {0} [{1}]", fi.Name, fi.Length);
                        }

                        // Renames the file with a time suffix; for example,
                        // XMPPRequestResponse.log becomes XMPPRequestResponse.log-14-05-09. MoveTo
                        // points fi at the new name, so Compress works on the renamed file and the
                        // next write creates a fresh log.
                        fi.MoveTo(fi + "-" + DateTime.Now.ToString("HH-mm-ss"));
                        ThreadPool.QueueUserWorkItem(new WaitCallback(Compress), fi);
                    }
                    // Path.Combine returns requestResponseLog unchanged when it is a rooted path,
                    // so the temp folder comes in only if that path is relative.
                    string logPath = Path.Combine(Path.GetTempPath(), requestResponseLog);
                    using (StreamWriter writer = new StreamWriter(logPath, true))
                    {
                        String[] reqres = logObj.Split('|');
                        // For example, the entry "Request:<a/>|Reply:<b/>" becomes two lines,
                        // "<time> | Request:<a/>" and "<time> | Reply:<b/>", both stamped with
                        // pattern.
                        writer.WriteLine("{0} | {1}", DateTime.Now.ToString(pattern), reqres[0]);
                        writer.WriteLine("{0} | {1}", DateTime.Now.ToString(pattern), reqres[1]);
                    }
                }
                catch (Exception e)
                {
                    if (logger != null)
                    {
                        logger.WarnFormat("Error:{0}", e.Message);
                    }
                    continue;
                }
            }
        }


        /// <summary>
        /// Runs on the thread pool with the renamed FileInfo. It writes a .gz copy beside the file
        /// unless the file is hidden or already .gz, then deletes the source file and trims old
        /// archives. Errors are logged, not thrown.
        /// </summary>
        public void Compress(Object o)
        {
            try
            {
                FileInfo fi = (FileInfo)o;
                using (FileStream inFile = fi.OpenRead())
                {
                    bool fileHidden = (File.GetAttributes(fi.FullName) & FileAttributes.Hidden) == FileAttributes.Hidden;
                    if (!fileHidden && fi.Extension != ".gz")
                    {
                        using (FileStream outFile = File.Create(fi.FullName + ".gz"))
                        {
                            using (GZipStream Compress = new GZipStream(outFile, CompressionMode.Compress))
                            {
                                inFile.CopyTo(Compress);
                                if(logger != null)
                                {
                                    logger.DebugFormat("Compressed {0} from {1} to {2} bytes.", fi.Name, fi.Length.ToString(), outFile.Length.ToString());
                                }

                            }
                        }
                    }

                }

                // Placed after the using block, so the read stream is already closed when the file
                // is deleted.
                File.Delete(fi.FullName);

                DirectoryInfo d = new DirectoryInfo(fi.Directory.FullName);
                // Counts every .gz in the log folder, not only this log's archives.
                FileSystemInfo[] Files = d.GetFileSystemInfos("*.gz");
                var FileR = from f in Files orderby f.CreationTime select f;

                // With exactly six archives, the oldest by creation time is removed, leaving five.
                if (FileR.Count() == 6)
                {
                    FileSystemInfo fis = FileR.FirstOrDefault();
                    fis.Delete();
                }

            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.ErrorFormat("Error:{0}", e.Message);
                }
            }
        }

        #region backup_decoding

        /// <summary>
        /// Offline decoder that reads XMPPRequestResponse.log from the current directory and
        /// overwrites XMPPRequest.decoded.log. It writes one output line per input line and picks
        /// the request or reply decoder by the text before the first ':'.
        /// </summary>
        public static void Main(string[] args)
        {
            string requestResponseLog = @"XMPPRequestResponse.log";
            string filename = "XMPPRequest.decoded.log";

            using (StreamWriter decodedWriter = new StreamWriter(filename, false))
            {
                using (StreamReader reader = new StreamReader(requestResponseLog, Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        XmlDocument doc = new XmlDocument();
                        string read = reader.ReadLine();
                        // Expects one request or reply per line in the "timestamp | prefix:xml" shape
                        // written by Write.
                        string entry = read.Substring(read.IndexOf(" | ") + 3);
                        // Splits only at the first ':', so "Request:<message ...>" gives "Request"
                        // and the XML, with any colons inside the XML kept.
                        String[] reqres = entry.Split(new char[] { ':' }, 2);


                        doc.LoadXml(reqres[1]);

                        XmlNodeList bodyNodeList = doc.GetElementsByTagName("body");
                        XmlNode bodyNode = bodyNodeList.Item(0);

                        if (reqres[0].StartsWith("Request"))
                        {
                            RequestDecode(decodedWriter, reqres, bodyNode);
                        }
                        else
                        {
                            ResponseDecode(decodedWriter, reqres, bodyNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the Base64 text of the document's first body element with its UTF-8 decoding
        /// and writes prefix, "|" and the XML. The XPath starts with //, so it searches from the
        /// document root rather than under bodyNode.
        /// </summary>
        private static void ResponseDecode(StreamWriter writer, string[] line, XmlNode bodyNode)
        {
            XmlNode base64Node = bodyNode.SelectSingleNode("//body");
            
            string base64Body = base64Node.InnerText;

            base64Body = base64Body.Replace("body", string.Empty);
            String s = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(base64Body));
            String replace = line[1].Replace(base64Body, s);
            writer.WriteLine(line[0] + "|" + replace);
        }

        /// <summary>
        /// Does the same for the first property element whose name child is "extendedResponse".
        /// Lines without one are copied with the ':' after the prefix turned into '|'.
        /// </summary>
        private static void RequestDecode(StreamWriter writer, string[] line, XmlNode bodyNode)
        {
            XmlNode base64Node = bodyNode.SelectSingleNode("//property[name='extendedResponse']");
            
            if (base64Node != null)
            {
                string base64Body = base64Node.InnerText;

                base64Body = base64Body.Replace("extendedResponse", string.Empty);
                String s = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(base64Body));
                String replace = line[1].Replace(base64Body, s);
                writer.WriteLine(line[0] + "|" + replace);
            }
            else
            {
                writer.WriteLine(line[0] + "|" + line[1]);
            }
        }

        #endregion
    
    }
}
