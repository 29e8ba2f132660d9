// Stand-in for the console helper DaldaLor32/64.exe that the framework's CommandPromptManager
// starts with the session id as its first argument (outside the tree). It runs the machine's shell
// (cmd.exe on Windows, /bin/sh elsewhere) with its input and output redirected, and serves
// ICommandPromptManagerRemotingObject at ipc://CommandPromptIpcChannel<sid>/RemotingObject until
// Stop. The console buffer is the shell's output, standard error included, as bytes: from the top
// it is all of it, otherwise what came since the previous read. Every character has the console's
// default attribute (light grey on black). Console parameters are kept as they are set; special
// and Alt keys are not supported. A Ctrl event interrupts the commands the shell runs (SIGINT).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using dradaria.agent.CommandPromptManagerInterface;

namespace DaldaLor
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The agent starts the helper as <binaries' folder>\DaldaLor64.exe. Off Windows the
            // runtime then takes the folder above for the application's base, so the framework's
            // assembly is looked for beside this file.
            string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location.Replace('\\', '/'));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            return Serve(args[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int Serve(string sid)
        {
            string channelName = "CommandPromptIpcChannel" + sid;
            IpcServerChannel channel = new IpcServerChannel(channelName, channelName);
            ChannelServices.RegisterChannel(channel, (object)channel is ISecurableChannel);
            using (ConsoleRelay console = new ConsoleRelay())
            {
                RemotingServices.Marshal(console, "RemotingObject", typeof(ICommandPromptManagerRemotingObject));
                console.Stopped.WaitOne();
                // The Stop call gets its answer before the channel goes.
                Thread.Sleep(500);
            }
            ChannelServices.UnregisterChannel(channel);
            return 0;
        }
    }

    public class ConsoleRelay : MarshalByRefObject, ICommandPromptManagerRemotingObject, IDisposable
    {
        private const ushort DefaultAttribute = 0x07;
        public readonly ManualResetEvent Stopped = new ManualResetEvent(false);
        private readonly Process shell;
        private readonly List<byte> buffer = new List<byte>();
        private readonly Hashtable parameters = new Hashtable();
        private int read;

        public ConsoleRelay()
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            ProcessStartInfo info = new ProcessStartInfo(windows ? "cmd.exe" : "/bin/sh");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.CreateNoWindow = true;
            shell = Process.Start(info);
            Copy(shell.StandardOutput.BaseStream);
            Copy(shell.StandardError.BaseStream);
        }

        private void Copy(Stream output)
        {
            new Thread(() =>
            {
                byte[] chunk = new byte[4096];
                int count;
                while ((count = output.Read(chunk, 0, chunk.Length)) > 0)
                {
                    lock (buffer)
                    {
                        buffer.AddRange(chunk.Take(count));
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public Hashtable GetConsoleParams(string action)
        {
            lock (parameters)
            {
                Hashtable result = new Hashtable(parameters);
                result["status"] = "ok";
                return result;
            }
        }

        public bool SetConsoleParams(string action, Hashtable values)
        {
            if (action != "dradaria.agent.CommandPromptManager.ConsoleInfoInfoSet")
                return false;
            lock (parameters)
            {
                foreach (DictionaryEntry entry in values)
                    parameters[entry.Key] = entry.Value;
            }
            return true;
        }

        public bool GenerateConsoleCtrlEvent(string action, uint ctrlKey)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return false;
            using (Process kill = Process.Start(new ProcessStartInfo("pkill", "-INT -P " + shell.Id) { UseShellExecute = false }))
            {
                kill.WaitForExit();
                return kill.ExitCode == 0;
            }
        }

        /// <summary>
        /// Typed text: a carriage return is the Enter key.
        /// </summary>
        public void SendText2Console(string action, string text)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                text = text.Replace("\r\n", "\n").Replace('\r', '\n');
            shell.StandardInput.Write(text);
            shell.StandardInput.Flush();
        }

        public byte[] GetConsoleBuffer(string action, bool fromTop)
        {
            lock (buffer)
            {
                byte[] bytes = buffer.Skip(fromTop ? 0 : read).ToArray();
                read = buffer.Count;
                return bytes;
            }
        }

        public ushort[] GetConsoleAttributes(string action, bool fromTop)
        {
            lock (buffer)
            {
                return Enumerable.Repeat(DefaultAttribute, buffer.Count - (fromTop ? 0 : read)).ToArray();
            }
        }

        public void Stop(string action)
        {
            Stopped.Set();
        }

        public void Dispose()
        {
            if (!shell.HasExited)
                shell.Kill();
            shell.Dispose();
        }
    }
}
