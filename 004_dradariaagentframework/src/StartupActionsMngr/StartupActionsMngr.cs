using System.IO;
using System.Xml.Serialization;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.StartupActionsMngr
{
    /// <summary>
    /// An action the agent runs when it next starts, e.g. after a reboot it requested.
    /// </summary>
    public abstract class StartupAction
    {
    }

    /// <summary>
    /// Keeps the actions for the agent's next start: one file per kind of action in the
    /// StartupActions folder beside the binaries, so setting an action replaces the earlier one
    /// of its kind.
    /// </summary>
    public class StartupActionsMngr
    {
        private static readonly string StartupActionsFolder = Path.Combine(Utility.ApplianceBaseDirectory, "StartupActions");

        private readonly IAgentLog _logger;

        public StartupActionsMngr(IAgentLog logger)
        {
            _logger = logger;
        }

        public void SetAction(StartupAction action)
        {
            Directory.CreateDirectory(StartupActionsFolder);
            string path = Path.Combine(StartupActionsFolder, action.GetType().Name + ".xml");
            using (var writer = File.CreateText(path))
            {
                new XmlSerializer(action.GetType()).Serialize(writer, action);
            }
            _logger.InfoFormat("StartupActionsMngr => {0} set for the next start.", action.GetType().Name);
        }
    }
}
