using System.Collections;

namespace dradaria.agent.CommandPromptManagerInterface
{
    /// <summary>
    /// The remoting object of the console helper process (DaldaLor32/64.exe), reached over IPC by
    /// CommandPromptManager. Each call names its action in the first argument.
    /// </summary>
    public interface ICommandPromptManagerRemotingObject
    {
        Hashtable GetConsoleParams(string action);
        bool SetConsoleParams(string action, Hashtable parameters);
        bool GenerateConsoleCtrlEvent(string action, uint ctrlKey);
        void SendText2Console(string action, string text);
        byte[] GetConsoleBuffer(string action, bool fromTop);
        ushort[] GetConsoleAttributes(string action, bool fromTop);
        void Stop(string action);
    }
}
