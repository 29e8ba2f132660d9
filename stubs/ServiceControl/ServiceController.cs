// Stand-in for the Windows Service Control Manager as System.ServiceProcess.ServiceController reaches it
// (on Mono ServiceController throws NotImplementedException). Only the members the project calls.
//
// The services file is named by the environment variable SERVICES_FILE (ServiceController.ServicesFileVariable);
// no file means no service is installed. Attributes marked * are required; the first value listed is the default.
// <Services>
//   <Service Name=* DisplayName= Status="Stopped|Running|StartPending|StopPending|ContinuePending|PausePending|Paused"
//            StartType="Manual|Automatic|Disabled" ImagePath= />
// </Services>
// A controller finds its service by Name or DisplayName, ignoring case, as the real one does. Every read goes to the
// file; Start and Stop write Status there, and setting StartType writes StartType.
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused }

    public enum ServiceStartMode { Automatic = 2, Manual = 3, Disabled = 4 }

    public enum ServiceType { Win32OwnProcess = 0x10 }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController
    {
        /// <summary>Environment variable that holds the services file path.</summary>
        public const string ServicesFileVariable = "SERVICES_FILE";

        private readonly string machineName;

        public ServiceController() : this(null) { }

        public ServiceController(string name) : this(name, ".") { }

        public ServiceController(string name, string machineName)
        {
            ServiceName = name;
            this.machineName = machineName;
        }

        public string ServiceName { get; set; }

        public ServiceControllerStatus Status => Get(Find(Load()), "Status", ServiceControllerStatus.Stopped);

        /// <summary>
        /// The setter goes beyond the real ServiceController, which cannot change a start type (on Windows that
        /// is ChangeServiceConfig, as RemoteServiceUtil calls it); here it writes the services file.
        /// </summary>
        public ServiceStartMode StartType
        {
            get { return Get(Find(Load()), "StartType", ServiceStartMode.Manual); }
            set { Set("StartType", value); }
        }

        /// <summary>
        /// Not on the real ServiceController (Windows keeps it in the service's registry key); here it is read
        /// from the services file.
        /// </summary>
        public string ImagePath => (string)Find(Load()).Attribute("ImagePath");

        /// <summary>
        /// The real handle is for advapi32 calls, which Linux does not have; the services file has no handle.
        /// </summary>
        public SafeHandle ServiceHandle
        {
            get { throw new PlatformNotSupportedException("The services file has no native service handle."); }
        }

        public void Start()
        {
            XElement service = Find(Load());
            if (Get(service, "StartType", ServiceStartMode.Manual) == ServiceStartMode.Disabled)
            {
                throw Failed("Cannot start service {0} on computer '{1}'.", 1058, "The service cannot be started, either because it is disabled or because it has no enabled devices associated with it");
            }
            if (Get(service, "Status", ServiceControllerStatus.Stopped) != ServiceControllerStatus.Stopped)
            {
                throw Failed("Cannot start service {0} on computer '{1}'.", 1056, "An instance of the service is already running");
            }
            Set("Status", ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
            {
                throw Failed("Cannot stop {0} service on computer '{1}'.", 1062, "The service has not been started");
            }
            Set("Status", ServiceControllerStatus.Stopped);
        }

        /// <summary>Waits with no time limit, as the real one does.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Thread.Sleep(250);
            }
        }

        /// <summary>Polls the file every 250 ms, as the real one polls the SCM.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        private static string FilePath => Environment.GetEnvironmentVariable(ServicesFileVariable);

        private static XDocument Load()
        {
            return File.Exists(FilePath) ? XDocument.Load(FilePath) : new XDocument(new XElement("Services"));
        }

        /// <summary>
        /// Only this machine's manager is reachable; a remote name fails the way an unreachable machine does.
        /// </summary>
        private XElement Find(XDocument services)
        {
            if (machineName != "." && !string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(string.Format("Cannot open Service Control Manager on computer '{0}'. This operation might require other privileges.", machineName),
                    new Win32Exception(1722, "The RPC server is unavailable"));
            }
            XElement service = services.Root.Elements("Service").FirstOrDefault(s =>
                string.Equals((string)s.Attribute("Name"), ServiceName, StringComparison.OrdinalIgnoreCase)
                || string.Equals((string)s.Attribute("DisplayName"), ServiceName, StringComparison.OrdinalIgnoreCase));
            if (service == null)
            {
                throw Failed("Service {0} was not found on computer '{1}'.", 1060, "The specified service does not exist as an installed service");
            }
            return service;
        }

        private void Set(string attribute, object value)
        {
            XDocument services = Load();
            Find(services).SetAttributeValue(attribute, value);
            services.Save(FilePath);
        }

        private static T Get<T>(XElement service, string attribute, T absent)
        {
            XAttribute value = service.Attribute(attribute);
            return value == null ? absent : (T)Enum.Parse(typeof(T), value.Value, true);
        }

        private InvalidOperationException Failed(string format, int error, string reason)
        {
            return new InvalidOperationException(string.Format(format, ServiceName, machineName), new Win32Exception(error, reason));
        }
    }
}
