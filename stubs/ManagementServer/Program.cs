// Stands in for the central management server that the agent talks to: the ServerMMS SOAP
// endpoint (rpc/encoded, the web methods of ServerMMSService) and plain file downloads (GET of any
// file under the folder). It answers from its state and from the folder given on the command line
// (layout in README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;

namespace ManagementServer
{
    partial class Program
    {
        const string Ns = "http://www.branovik.com/mickey";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string EncNs = "http://schemas.xmlsoap.org/soap/encoding/";
        const int TokenDays = 30;

        /// <summary>
        /// Fault strings by AgentStatus name. StatusMachine.ProcessError matches the leading code
        /// (SERVER_CODE_*) of the fault string.
        /// </summary>
        static readonly Dictionary<string, string> Faults = new Dictionary<string, string>
        {
            { "ServerBusy", "8400 Server is busy" },
            { "ServerUpgrading", "1113 Server is upgrading" },
            { "Normal2", "5000 Generic server error" },
            { "InvalidApplianceVersion", "4006 Invalid appliance version" },
            { "InvalidSession", "4000 SessionID not found or has expired" },
            { "InvalidAppliance", "3031 Invalid appliance" },
            { "DeviceDeleted", "3036 Device deleted" },
            { "InvalidBearerToken", "3015 Invalid bearer token" },
            { "SystemShutdown", "1111 System shutdown in progress" },
        };

        static string folder;
        static int received;
        static int lastSessionId = new Random().Next(1000, 1000000);
        static readonly Dictionary<int, int> sessions = new Dictionary<int, int>(); // session id -> appliance id
        static readonly HashSet<string> issuedTokenIds = new HashSet<string>();
        static readonly byte[] key = Encoding.UTF8.GetBytes("ManagementServer stand-in signing key");

        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: ManagementServer.exe <port> <folder>");
                return;
            }
            folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(Path.Combine(folder, "received"));
            received = Directory.GetFiles(Path.Combine(folder, "received")).Length;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("ManagementServer on http://127.0.0.1:{0}/, folder {1}", args[0], folder);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.HttpMethod == "GET")
                {
                    ServeFile(ctx);
                }
                else if (ctx.Request.Url.AbsolutePath.StartsWith("/http-bind"))
                {
                    Bosh(ctx);
                }
                else
                {
                    Soap(ctx);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                ctx.Response.StatusCode = 500;
            }
            finally
            {
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// GET /download/name serves folder/download/name; any other path likewise.
        /// </summary>
        static void ServeFile(HttpListenerContext ctx)
        {
            string path = Path.Combine(folder, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/'));
            Console.WriteLine("GET {0}", path);
            if (!File.Exists(path))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            using (FileStream file = File.OpenRead(path))
            {
                ctx.Response.ContentLength64 = file.Length;
                file.CopyTo(ctx.Response.OutputStream);
            }
        }

        /// <summary>
        /// Reads the call with a serializer built from the ServerMMSService method of the same
        /// name, the way the client builds its own, and writes the answer or a SOAP fault.
        /// </summary>
        static void Soap(HttpListenerContext ctx)
        {
            string raw = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            XmlReader reader = XmlReader.Create(new StringReader(raw));
            reader.ReadToFollowing("Body", SoapNs);
            reader.ReadStartElement();
            reader.MoveToContent();
            string op = reader.LocalName;
            MethodInfo method = typeof(ServerMMSService).GetMethod(op);

            MemoryStream body = new MemoryStream();
            XmlWriter writer = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
            writer.WriteStartElement("soap", "Envelope", SoapNs);
            writer.WriteAttributeString("xmlns", "soapenc", null, EncNs);
            writer.WriteAttributeString("xmlns", "xsi", null, XmlSchema.InstanceNamespace);
            writer.WriteAttributeString("xmlns", "xsd", null, XmlSchema.Namespace);
            writer.WriteStartElement("soap", "Body", SoapNs);
            try
            {
                if (method == null || method.GetCustomAttribute<SoapRpcMethodAttribute>() == null)
                {
                    throw new SoapException("Unknown operation " + op, SoapException.ClientFaultCode);
                }
                ParameterInfo[] inputs = method.GetParameters().Where(p => !p.IsOut).ToArray();
                object[] values = (object[])Serializer(op, inputs.Select(p => Member(p.Name, p.ParameterType, p))).Deserialize(reader, EncNs);
                Dictionary<string, object> args = new Dictionary<string, object>();
                for (int i = 0; i < inputs.Length; i++)
                {
                    args[inputs[i].Name] = values[i];
                }
                Console.WriteLine("SOAP {0}", op);
                object[] answer = Answer(op, method, args, ctx.Request.Headers["Authorization"], raw);

                IEnumerable<XmlReflectionMember> outputs = method.GetParameters().Where(p => p.IsOut).Select(p => Member(p.Name, p.ParameterType, p));
                if (method.ReturnType != typeof(void))
                {
                    outputs = new[] { Member(op + "Result", method.ReturnType, method.ReturnParameter) }.Concat(outputs);
                }
                writer.WriteAttributeString("soap", "encodingStyle", SoapNs, EncNs);
                Serializer(op + "Response", outputs).Serialize(writer, answer, null, EncNs);
            }
            catch (SoapException ex)
            {
                Console.WriteLine("SOAP {0}: fault {1}", op, ex.Message);
                ctx.Response.StatusCode = 500;
                writer.WriteStartElement("soap", "Fault", SoapNs);
                writer.WriteElementString("faultcode", "soap:" + ex.Code.Name);
                writer.WriteElementString("faultstring", ex.Message);
                // A body fault carries detail; without it Mono's client throws SoapHeaderException,
                // which StatusMachine.ProcessError (exact type match) does not take for SoapException.
                writer.WriteElementString("detail", "");
                writer.WriteEndElement();
            }
            writer.WriteEndDocument();
            writer.Flush();
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = body.Length;
            body.WriteTo(ctx.Response.OutputStream);
        }

        /// <summary>
        /// Return value first, then the out parameters, as the client's Invoke hands them back.
        /// </summary>
        static object[] Answer(string op, MethodInfo method, Dictionary<string, object> args, string authorization, string raw)
        {
            string statusFile = Path.Combine(folder, "status.txt");
            string status = File.Exists(statusFile) ? File.ReadAllText(statusFile).Trim() : "";
            if (status != "" && status != "Normal")
            {
                throw Fault(Faults.TryGetValue(status, out string text) ? text : status);
            }
            int applianceId = 0;
            lock (sessions)
            {
                if (args.ContainsKey("sessionID") && !sessions.TryGetValue((int)args["sessionID"], out applianceId))
                {
                    throw Fault(Faults["InvalidSession"]);
                }
                if (authorization != null && args.ContainsKey("sessionID") && op != "AcquireToken" && !ValidToken(authorization.Replace("Bearer ", "")))
                {
                    throw Fault(Faults["InvalidBearerToken"]);
                }
                switch (op)
                {
                    case "SessionHello":
                        if ((int)args["applianceID"] <= 0)
                        {
                            throw Fault(Faults["InvalidAppliance"]);
                        }
                        sessions[++lastSessionId] = (int)args["applianceID"];
                        return new object[] { lastSessionId };
                    case "SessionQuit":
                        return new object[] { sessions.Remove((int)args["sessionID"]) };
                    case "AppliancePing":
                        return new object[] { true };
                    case "AcquireToken":
                    case "RenewToken":
                        return new object[] { Mint(applianceId) };
                    case "ConfirmTokenReceived":
                        if (!issuedTokenIds.Contains((string)args["jti"]))
                        {
                            throw Fault(Faults["InvalidBearerToken"]);
                        }
                        return new object[0];
                    case "ApplianceGetConfig":
                        return new object[] { Config((string[])args["configTypes"], null) };
                    case "ApplianceGetConfig1":
                        return new object[] { Config((string[])args["configTypes"], (T_Config[])args["inputParameters"]) };
                }
            }

            // Lists (tasks, modules, actions...) come from <Operation>.xml in the folder, else empty.
            Type returnType = method.ReturnType;
            if (returnType.IsArray && returnType != typeof(int[]))
            {
                string file = Path.Combine(folder, op + ".xml");
                return new object[] { File.Exists(file) ? Load(returnType, file) : Array.CreateInstance(returnType.GetElementType(), 0) };
            }

            // Everything else is a submit: the request is kept as received.
            string saved = Path.Combine(folder, "received", op + "_" + Interlocked.Increment(ref received) + ".xml");
            File.WriteAllText(saved, raw);
            Console.WriteLine("  stored {0}", saved);
            if (op == "ApplianceRegistration")
            {
                int newApplianceId = Directory.GetFiles(Path.Combine(folder, "received"), "ApplianceRegistration_*").Length;
                return new object[] { true, newApplianceId, 0, Mint(newApplianceId), "" };
            }
            // Accepted: true, "", no rejected ids.
            return method.GetParameters().Where(p => p.IsOut).Select(p => p.ParameterType.GetElementType())
                .Prepend(returnType).Where(t => t != typeof(void)).Select(Neutral).ToArray();
        }

        /// <summary>
        /// config.xml holds a T_Config[] (XmlSerializer); the entries whose Key1 is asked for are
        /// answered. With input parameters only the complex values whose Key1 starts with one of
        /// their Key1 are kept.
        /// </summary>
        static T_Config[] Config(string[] configTypes, T_Config[] filter)
        {
            string file = Path.Combine(folder, "config.xml");
            T_Config[] all = File.Exists(file) ? (T_Config[])Load(typeof(T_Config[]), file) : new T_Config[0];
            return all.Where(c => configTypes.Contains(c.Key1)).Select(c => filter == null ? c : new T_Config
            {
                Key1 = c.Key1,
                Key2 = c.Key2,
                Values = c.Values,
                ComplexValues = (c.ComplexValues ?? new T_Config[0]).Where(v => filter.Any(f => v.Key1.StartsWith(f.Key1))).ToArray(),
            }).ToArray();
        }

        static string Mint(int applianceId)
        {
            string jti = Guid.NewGuid().ToString();
            lock (sessions)
            {
                issuedTokenIds.Add(jti);
            }
            long exp = (long)(DateTime.UtcNow.AddDays(TokenDays) - new DateTime(1970, 1, 1)).TotalSeconds;
            string unsigned = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "."
                + Base64Url(Encoding.UTF8.GetBytes("{\"jti\":\"" + jti + "\",\"sub\":\"" + applianceId + "\",\"exp\":" + exp + "}"));
            return unsigned + "." + Sign(unsigned);
        }

        /// <summary>
        /// A token is valid when this server signed it and it has not expired.
        /// </summary>
        static bool ValidToken(string token)
        {
            int dot = token.LastIndexOf('.');
            return dot > 0 && Sign(token.Substring(0, dot)) == token.Substring(dot + 1) && JwtDecoder.ReadToken(token).ValidTo > DateTime.UtcNow;
        }

        static string Sign(string text)
        {
            return Base64Url(new HMACSHA256(key).ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        static SoapException Fault(string text)
        {
            return new SoapException(text, SoapException.ServerFaultCode);
        }

        static object Neutral(Type type)
        {
            if (type == typeof(bool))
            {
                return true;
            }
            if (type == typeof(string))
            {
                return "";
            }
            return type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type);
        }

        static object Load(Type type, string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        static XmlReflectionMember Member(string name, Type type, ICustomAttributeProvider attributes)
        {
            return new XmlReflectionMember { MemberName = name, MemberType = type.IsByRef ? type.GetElementType() : type, SoapAttributes = new SoapAttributes(attributes) };
        }

        static readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// One serializer per message, built on its first use (building one takes a while).
        /// </summary>
        static XmlSerializer Serializer(string element, IEnumerable<XmlReflectionMember> members)
        {
            lock (serializers)
            {
                if (!serializers.TryGetValue(element, out XmlSerializer serializer))
                {
                    SoapReflectionImporter importer = new SoapReflectionImporter();
                    importer.IncludeTypes(typeof(ServerMMSService));
                    serializer = XmlSerializer.FromMappings(new XmlMapping[] { importer.ImportMembersMapping(element, Ns, members.ToArray(), true, true, false) })[0];
                    serializers[element] = serializer;
                }
                return serializer;
            }
        }
    }
}
