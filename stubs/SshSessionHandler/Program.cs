// Stand-in for the SSH session handler, the program the framework's SshPipeHandler starts (outside
// the tree). It listens on the named pipe that SSH_HANDLER_PIPE_NAME names; each connection brings
// one JSON request {SessionId, Method, WaitForResponse, Params} and, when WaitForResponse is set,
// gets one JSON response {result, error, code} back. The SSH work is done with SSH.NET: its own
// crypto, so the OpenSSL and FIPS variables the agent sets (GO_OPENSSL_VERSION_OVERRIDE,
// GOLANG_FIPS, SSH_HANDLER_FIPS_ENABLED) are not read, and commands run without a pseudo-terminal
// (request_pty is not honoured). Files are copied over SFTP, so the server needs its sftp
// subsystem. SSH.Exit ends the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renci.SshNet;

namespace SshSessionHandler
{
    public static class Program
    {
        private static readonly Dictionary<string, SshClient> sessions = new Dictionary<string, SshClient>();

        public static int Main(string[] args)
        {
            string pipeName = Environment.GetEnvironmentVariable("SSH_HANDLER_PIPE_NAME");
            if (string.IsNullOrEmpty(pipeName))
                return 1;
            while (true)
            {
                NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipe.WaitForConnection();
                new Thread(() => Serve(pipe)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    JObject request = JObject.Load(new JsonTextReader(new StreamReader(pipe, new UTF8Encoding(false))));
                    string method = (string)request["Method"];
                    JObject response = Handle(method, (string)request["SessionId"], request["Params"] as JObject);
                    if ((bool?)request["WaitForResponse"] == true)
                    {
                        byte[] bytes = new UTF8Encoding(false).GetBytes(response.ToString(Formatting.None));
                        pipe.Write(bytes, 0, bytes.Length);
                        pipe.Flush();
                    }
                    if (method == "SSH.Exit")
                        Exit();
                }
                catch (IOException)
                {
                    // The agent closed its end first.
                }
            }
        }

        private static JObject Reply(object result, string error, int code)
        {
            return new JObject { { "result", result == null ? null : JToken.FromObject(result) }, { "error", error }, { "code", code } };
        }

        private static JObject Handle(string method, string sessionId, JObject parameters)
        {
            try
            {
                switch (method)
                {
                    case "SSH.Connect":
                    case "SSH.ConnectWithKey":
                        return Connect(sessionId, parameters, method == "SSH.ConnectWithKey");
                    case "SSH.Exit":
                        return Reply(true, string.Empty, 0);
                }
                SshClient client;
                lock (sessions)
                {
                    sessions.TryGetValue(sessionId ?? string.Empty, out client);
                }
                if (method == "SSH.IsConnected")
                    return Reply(client != null && client.IsConnected, string.Empty, 0);
                if (client == null)
                    return Reply(null, "no session " + sessionId, 1);
                switch (method)
                {
                    case "SSH.Disconnect":
                        lock (sessions)
                        {
                            sessions.Remove(sessionId);
                        }
                        client.Dispose();
                        return Reply(true, string.Empty, 0);
                    case "SSH.ExecuteCommand":
                        using (SshCommand command = client.CreateCommand((string)parameters["command"]))
                        {
                            command.CommandTimeout = TimeSpan.FromSeconds((int)parameters["timeOutSec"]);
                            command.Execute();
                            return Reply(command.Result, command.Error, command.ExitStatus ?? -1);
                        }
                    case "SSH.CopyFileToRemote":
                        using (SftpClient sftp = new SftpClient(client.ConnectionInfo))
                        using (FileStream file = File.OpenRead((string)parameters["localPath"]))
                        {
                            sftp.OperationTimeout = TimeSpan.FromSeconds((int)parameters["timeOutSec"]);
                            sftp.Connect();
                            sftp.UploadFile(file, (string)parameters["remotePath"]);
                            return Reply(true, string.Empty, 0);
                        }
                    case "SSH.RemotePortForward":
                        ForwardedPortRemote port = new ForwardedPortRemote((uint)parameters["serverPort"], (string)parameters["targetHost"], (uint)parameters["targetPort"]);
                        client.AddForwardedPort(port);
                        port.Start();
                        return Reply(true, string.Empty, 0);
                    default:
                        return Reply(null, "unknown method " + method, 1);
                }
            }
            catch (Exception e)
            {
                return Reply(null, e.Message, 1);
            }
        }

        /// <summary>
        /// url is "host:port"; the secret is a password or the text of a private key.
        /// </summary>
        private static JObject Connect(string sessionId, JObject parameters, bool withKey)
        {
            string user = (string)parameters["user"];
            string url = (string)parameters["url"];
            int colon = url.LastIndexOf(':');
            string host = url.Substring(0, colon);
            int port = int.Parse(url.Substring(colon + 1));
            AuthenticationMethod method;
            if (withKey)
                method = new PrivateKeyAuthenticationMethod(user, new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes((string)parameters["privateKey"]))));
            else
                method = new PasswordAuthenticationMethod(user, (string)parameters["password"]);
            SshClient client = new SshClient(new ConnectionInfo(host, port, user, method));
            client.Connect();
            lock (sessions)
            {
                sessions[sessionId] = client;
            }
            return Reply(true, string.Empty, 0);
        }

        private static void Exit()
        {
            lock (sessions)
            {
                foreach (SshClient client in sessions.Values)
                    client.Dispose();
                sessions.Clear();
            }
            Environment.Exit(0);
        }
    }
}
