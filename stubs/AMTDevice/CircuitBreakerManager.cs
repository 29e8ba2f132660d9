// Stand-in for the client of the Intel AMT System Defense interface: the AMT firmware of each managed host, which
// CircuitBreaker reaches over the network (port 16992), is a device. CircuitBreakerService is the connection to one
// host's device, CircuitBreakerManager sets or removes the task's System Defense policy on it.
//
// The devices are files in the folder named by the environment variable AMT_DEVICES (CircuitBreakerService.DevicesVariable),
// one per host, <host>.xml. No file means no device answers at that host. A device takes only its own credentials:
// <AmtDevice User="admin" Password="secret">
//   <SystemDefensePolicy Precedence="5"> <Allow Address="192.168.1.20" /> ... </SystemDefensePolicy>
// </AmtDevice>
// The policy element is there while the policy is enabled, with one Allow element for the address filter and one for
// each of the probe's own addresses; all other traffic is blocked. Disable removes it. The manager writes the file.
// RemoteExecutionModule.csproj compiles this file into the module: it works in CircuitBreaker's own types.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using dradaria.agent.framework;

namespace dradaria.agent.module.RemoteExecutionModule
{
    public class CircuitBreakerService : IDisposable
    {
        /// <summary>Environment variable that holds the devices folder.</summary>
        public const string DevicesVariable = "AMT_DEVICES";

        private readonly string host;
        private readonly CircuitBreaker.CircuitBreakerServiceParameters parameters;

        public CircuitBreakerService(string host, CircuitBreaker.CircuitBreakerServiceParameters parameters)
        {
            this.host = host;
            this.parameters = parameters;
        }

        public string Host
        {
            get { return host; }
        }

        private string DeviceFile
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable(DevicesVariable) ?? "", host + ".xml"); }
        }

        /// <summary>
        /// The device's state; null when it refuses the credentials. Throws when no device answers.
        /// </summary>
        public XDocument Open()
        {
            if (!File.Exists(DeviceFile))
            {
                throw new WebException(string.Format("No AMT device answers at {0}:{1}", host, parameters.Port), WebExceptionStatus.ConnectFailure);
            }
            XDocument device = XDocument.Load(DeviceFile);
            NetworkCredential credentials = parameters.AMTCredentials;
            if (credentials.UserName != (string)device.Root.Attribute("User") || credentials.Password != (string)device.Root.Attribute("Password"))
            {
                return null;
            }
            return device;
        }

        public void Save(XDocument device)
        {
            device.Save(DeviceFile);
        }

        public void Dispose()
        {
        }
    }

    public class CircuitBreakerManager
    {
        private readonly CircuitBreaker.CircuitBreakerTaskParameters parameters;
        private readonly AgentLog logger;

        public CircuitBreakerManager(CircuitBreaker.CircuitBreakerTaskParameters parameters, AgentLog logger)
        {
            this.parameters = parameters;
            this.logger = logger;
        }

        public static CircuitBreakerService CreateService(string host, CircuitBreaker.CircuitBreakerServiceParameters parameters)
        {
            return new CircuitBreakerService(host, parameters);
        }

        /// <summary>
        /// Enables or removes the policy on the service's device; false when the device refuses.
        /// </summary>
        public bool Execute(CircuitBreakerService service, out string detail)
        {
            XDocument device = service.Open();
            if (device == null)
            {
                detail = "The AMT device at " + service.Host + " refused the credentials";
                return false;
            }
            device.Root.Elements("SystemDefensePolicy").Remove();
            if (parameters.Action == CircuitBreaker.CircuitBreakerActions.Enable)
            {
                IPAddress[] allowed = (parameters.AllowAddress ? parameters.AddressFilter : new IPAddress[0])
                    .Concat(parameters.AllowProbe ? parameters.ProbeAddress : new IPAddress[0]).ToArray();
                device.Root.Add(new XElement("SystemDefensePolicy", new XAttribute("Precedence", parameters.PolicyPrecedence),
                    allowed.Select(a => new XElement("Allow", new XAttribute("Address", a)))));
                detail = string.Format("System Defense policy enabled on {0}, precedence {1}, allowed {2}", service.Host, parameters.PolicyPrecedence,
                    string.Join(", ", allowed.Select(a => a.ToString())));
            }
            else
            {
                detail = "System Defense policy removed from " + service.Host;
            }
            service.Save(device);
            if (logger.IsDebugEnabled) logger.Debug(detail);
            return true;
        }
    }
}
