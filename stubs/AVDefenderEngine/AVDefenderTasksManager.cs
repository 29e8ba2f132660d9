// Stand-in for the agent's client of the AV engine (AVDefenderTasksManager, AVDefenderServiceCommon): the engine is the
// local AV product behind the Windows service epag, a host program that the client reaches over the engine's own IPC.
// This one answers from the engine's state in a folder named by the environment variable AV_ENGINE
// (AVDefenderTasksManager.EngineFolderVariable); no such folder means the engine is not there, and the client is not
// connected. The files, each read when asked:
//   ProductStatus.json    the product status (NovaProductStatus)
//   LastUpdateEvent.json  the last update event (NovaUpdateEvent)
//   ScanSession           the last scan session as the engine gives it: XML (<ScanSummary startTime= duration=> with a
//                         child per object type carrying scanned=, infected=, deleted=, ...), or on the newer product
//                         the JSON scan event (ScanLogEvent) that names its scan log
// A missing file is an answer the engine does not have (null).
// AVDefenderModule.csproj compiles this file into the module: it answers in the module's own types, so it cannot be an
// assembly the module references.
using System;
using System.IO;
using System.Threading;
using dradaria.agent.AVDefenderUtil.NOVAProductStatus;
using dradaria.agent.AVDefenderUtil.NOVAUpdateEvent;
using dradaria.agent.framework;
using Newtonsoft.Json;

namespace dradaria.agent.AVDefenderMaintenance
{
    public class AVDefenderTasksManager
    {
        /// <summary>Environment variable that holds the engine's folder.</summary>
        public const string EngineFolderVariable = "AV_ENGINE";

        public static readonly AVDefenderTasksManager Instance = new AVDefenderTasksManager();

        private bool started;

        private AVDefenderTasksManager()
        {
        }

        private static string EngineFolder => Environment.GetEnvironmentVariable(EngineFolderVariable);

        /// <summary>True once the manager has been started.</summary>
        public bool IsBitDefenderServerRunning()
        {
            return started;
        }

        /// <summary>
        /// Starts the manager; it connects to the engine whenever the engine is there.
        /// </summary>
        public void Start(bool waitForConnection)
        {
            started = true;
            if (waitForConnection)
            {
                new AVDefenderServiceCommon().WaitForConnection(null);
            }
        }

        public bool ClientConnectedToServer => started && !string.IsNullOrEmpty(EngineFolder) && Directory.Exists(EngineFolder);

        public string GetScanSessionAsXmlString()
        {
            return Read("ScanSession");
        }

        public NovaProductStatus GetNovaProductStatus()
        {
            string json = Read("ProductStatus.json");
            return json == null ? null : JsonConvert.DeserializeObject<NovaProductStatus>(json);
        }

        public NovaUpdateEvent GetLastNovaUpdateStatus()
        {
            string json = Read("LastUpdateEvent.json");
            return json == null ? null : JsonConvert.DeserializeObject<NovaUpdateEvent>(json);
        }

        private string Read(string name)
        {
            if (!ClientConnectedToServer)
            {
                throw new InvalidOperationException("Not connected to the AV engine.");
            }
            string file = Path.Combine(EngineFolder, name);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }
    }

    public class AVDefenderServiceCommon
    {
        private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Waits up to ten seconds for the tasks manager to be connected to the engine.
        /// </summary>
        public void WaitForConnection(AgentLog logger)
        {
            DateTime end = DateTime.UtcNow + ConnectionTimeout;
            while (!AVDefenderTasksManager.Instance.ClientConnectedToServer && DateTime.UtcNow < end)
            {
                Thread.Sleep(250);
            }
            if (!AVDefenderTasksManager.Instance.ClientConnectedToServer && logger != null && logger.IsWarnEnabled)
            {
                logger.WarnFormat("No connection to the AV engine after {0} seconds", ConnectionTimeout.TotalSeconds);
            }
        }
    }
}
