using System.IO;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// A connection to a remote machine's file share (\\host\share) that the FileIOHelper calls
    /// make before they touch a path on it. On Windows this is a WNetAddConnection2 session; Mono
    /// has no such call and reaches a share only where it is already mounted, so Connect checks
    /// that the share can be reached.
    /// </summary>
    public class WNetConnection
    {
        private readonly string shareName;

        public WNetConnection(string shareName)
        {
            this.shareName = shareName;
        }

        public bool Connected { get; private set; }

        public void Connect()
        {
            if (!Directory.Exists(shareName))
            {
                throw new IOException("The share " + shareName + " cannot be reached");
            }
            Connected = true;
        }
    }
}
