/*
 * Holds the monitor's fixed settings: the folder that message files are written to, a per-method
 * filter that accepts every method name, and a cleanup hook that MessagesManager calls.
 */
using System.IO;

namespace dradaria.agent.framework
{
    internal class MessageMonitorSettings
    {
        ///////////////////////////////////////////////////////////////////////
        public MessageMonitorSettings()
        {
            // The folder is created once, when MessagesManager builds its settings, so
            // AgentSoapMessage.Save can write files without checking that the folder exists.
            DirectoryInfo di = new DirectoryInfo(SaveFolder);
            if (!di.Exists)
            {
                di.Create();
            }
        }

        ///////////////////////////////////////////////////////////////////////
        public string SaveFolder
        {
            get
            {
                return "C:\\Program Files\\Branovik Technologies\\Windows Agent\\persistence\\SoapMessages";
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // return false if you want to exclude (filter)
        public bool DoProcessMessage(string methodName)
        {
            return true;
        }

        public void CleanupOldMessages()
        {

        }
    }
}
