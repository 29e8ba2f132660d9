using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Security.Cryptography;
using System.Threading;
using NUSClientPublic;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// The NUS server stand-in (NUSPublic.exe, built beside the tests) on a free loopback port,
    /// over a cache folder of two updates: one of three blocks and one small.
    /// </summary>
    public sealed class NUSServerFixture : IDisposable
    {
        public const string Key = "nus-key";
        public readonly string Cache = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NUSCache-" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly byte[] Large = new byte[600000];
        public readonly int Port;
        private readonly Process server;

        public NUSServerFixture()
        {
            new Random(17).NextBytes(Large);
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(Cache, "KB5001234")).FullName, "kb5001234.msu"), Large);
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Cache, "KB5005678")).FullName, "kb5005678.cab"), "small");
            server = Start(Cache, Key, out Port);
        }

        public static Process Start(string cache, string key, out int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" {3}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NUSPublic.exe"), port, cache, key));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            ManualResetEvent listening = new ManualResetEvent(false);
            Process process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("NUS server on")) listening.Set(); };
            process.BeginOutputReadLine();
            Assert.True(listening.WaitOne(30000), "the NUS server stand-in did not start");
            return process;
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Cache, true);
        }
    }

    /// <summary>
    /// The update-cache client (003) against the NUS server stand-in. The client keeps one remoting
    /// channel per process, with the key of the instance that registered it.
    /// </summary>
    public class NUSClientTests : IClassFixture<NUSServerFixture>, IDisposable
    {
        private readonly NUSServerFixture server;
        private readonly string destination = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NUSDownload-" + Guid.NewGuid().ToString("N"))).FullName;

        public NUSClientTests(NUSServerFixture server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            Directory.Delete(destination, true);
        }

        private UpdateService Client()
        {
            return new UpdateService(IPAddress.Loopback, server.Port, NUSServerFixture.Key);
        }

        [Fact]
        public void ListsTheCachedUpdatesAndDownloadsOneInBlocks()
        {
            UpdateService client = Client();
            client.Hello();
            Assert.Equal(new[] { "KB5001234", "KB5005678" }, client.ListAllUpdates().OrderBy(id => id));
            Dictionary<string, string> info = client.DownloadInfo("KB5001234");
            Assert.Equal("600000", info["fileSize"]);
            string checksum = string.Concat(SHA1.Create().ComputeHash(server.Large).Select(b => b.ToString("x2")));
            Assert.Equal(checksum, info["checksum"]);

            string path = destination;
            Assert.Equal(DownloadStatus.Complete, client.Download("KB5001234", info["location"], info["filename"], 600000, info["checksum"], ref path));
            Assert.Equal(server.Large, File.ReadAllBytes(path));
        }

        [Fact]
        public void ChecksumMismatchFails()
        {
            UpdateService client = Client();
            Dictionary<string, string> info = client.DownloadInfo("KB5005678");
            string path = destination;
            Assert.Equal(DownloadStatus.FailedCheckSum, client.Download("KB5005678", info["location"], info["filename"], 5, new string('0', 40), ref path));
        }

        [Fact]
        public void SubmitIsRecordedByTheServer()
        {
            Client().Submit("KB5009999", "http://updates.test/kb5009999.msu", "kb5009999.msu", "Security update", "1024", "5009999", "1.0", "x64", "en-US", true);
            Assert.Contains("KB5009999\thttp://updates.test/kb5009999.msu\tkb5009999.msu\tSecurity update\t1024\t5009999\t1.0\tx64\ten-US\tTrue", File.ReadAllLines(Path.Combine(server.Cache, "submitted.txt")));
        }

        [Fact]
        public void UnknownUpdateGivesTheServersException()
        {
            UpdateService client = Client();
            Assert.Throws<NUSPublic.InvalidLocationException>(() => client.DownloadInfo("KB0000000"));
            string path = destination;
            Assert.Equal(DownloadStatus.InvalidCacheLocation, client.Download("KB0000000", "anywhere", "kb0000000.msu", 10, "", ref path));
            Assert.False(File.Exists(path));
        }

        /// <summary>
        /// A server of its own, so that no proxy cached for the fixture's address carries the key;
        /// the channel another test registered goes first, as in a new process.
        /// </summary>
        [Fact]
        public void WrongKeyIsRefused()
        {
            IChannel channel = ChannelServices.GetChannel("UpdateService");
            if (channel != null)
                ChannelServices.UnregisterChannel(channel);
            int port;
            Process other = NUSServerFixture.Start(server.Cache, NUSServerFixture.Key, out port);
            try
            {
                UpdateService client = new UpdateService(IPAddress.Loopback, port, "wrong-key");
                Assert.Equal("Invalid authentication key", Assert.Throws<RemotingException>(() => client.Hello()).Message);
                Assert.Null(ChannelServices.GetChannel("UpdateService"));
            }
            finally
            {
                other.Kill();
                other.WaitForExit();
            }
        }
    }
}
