/*
 * Holds string constants for code-drop handling: the temp folder under the appliance base
 * directory, the trigger file names, the message parameter that carries the download name, and
 * service directory names.
 */
using System;

namespace dradaria.agent.framework.xmpp
{
    public class CodeDropConstants
    {
        public const String codeDropTempDir = "\\Temp\\CodeDropTmp";
        /// <summary>
        /// A wildcard pattern that matches both trigger file names below.
        /// </summary>
        public const String codeDropTriggerFile = "*.codedrop";
        public const String agentCodeDropTriggerFile = "agent.codedrop";
        public const String probeCodeDropTriggerFile = "probe.codedrop";
        public const String codedropXML = "CodeDropMeta.xml";
        public const String AgentServiceDir = "Windows Agent";
        public const String AutomationManagerAgentServiceDir = "AutomationManagerAgent";
        public const String ReactiveDir = "Reactive";
        public const String WSPServiceDir = "Windows Software Probe";
        public const String parameterNode = "parameter";
        public const String parameterName = "downloadDir";
        public const String codedropDir = "CodeDrop";
    }
}
