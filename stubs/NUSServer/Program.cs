// Stands in for the NUS update-cache server's host program: it hosts UpdateService on
// tcp://127.0.0.1:<port>/UpdateService behind the framework's BranovikServerSink, which refuses a
// call whose AuthenticationKey header is not the key given here, until it is killed.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using dradaria.agent.framework.Communication.APC;

namespace NUSPublic
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: NUSPublic.exe <port> <cache folder> <authentication key>");
                return;
            }
            UpdateService.Folder = Path.GetFullPath(args[1]);
            BranovikServerSink sink = new BranovikServerSink { AuthenticationKey = args[2] };
            Hashtable properties = new Hashtable { { "name", "UpdateService" }, { "port", int.Parse(args[0]) }, { "bindTo", "127.0.0.1" } };
            ChannelServices.RegisterChannel(new TcpServerChannel(properties, SinkHelper.SetupServerSink(sink)), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(UpdateService), "UpdateService", WellKnownObjectMode.Singleton);
            Console.WriteLine("NUS server on tcp://127.0.0.1:" + args[0] + "/UpdateService, cache " + UpdateService.Folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
