/*
 * Applies an enable or disable action to each host in a semicolon-separated list, through one
 * CircuitBreakerManager and a service created for each host. Execute reads the task's Hashtable
 * through ParseStringParameter and ParseIntParameter and fills a task-parameter object and a
 * service-parameter object before any host is contacted. Each host's outcome is queued right away
 * by SendDeviceResult as a "Running" update. The value Execute returns comes from
 * GenerateTaskResult and only says whether the task as a whole completed. The taskStartTime field
 * is set at the start of Execute and shared by every device result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using dradaria.agent.framework;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.corelib.text;
using System.Net.Sockets;


namespace dradaria.agent.module.RemoteExecutionModule
{
    public class CircuitBreaker : RemoteExecutionBase
    {
        public class CircuitBreakerTaskParameters
        {
            /// <summary>
            /// Set from the mandatory action parameter; text matching neither the enable nor the
            /// disable keyword makes Execute fail with an invalid-parameter error.
            /// </summary>
            public CircuitBreakerActions Action;
            /// <summary>
            /// Parsed in Execute within 0 to 100, and set to 1 when the parameter is missing or not
            /// an integer.
            /// </summary>
            public uint PolicyPrecedence = 1;
            /// <summary>
            /// Stays empty unless an address filter is given; then it holds exactly one IPv4
            /// address built by ConvertToIPAddress.
            /// </summary>
            public IPAddress[] AddressFilter = new IPAddress[0];
            /// <summary>
            /// True exactly when a non-empty address filter was supplied and passed ValidIP.
            /// </summary>
            public bool AllowAddress;
            /// <summary>
            /// Set only when the allow-probe parameter equals "true", ignoring case and surrounding
            /// spaces; a missing value or any other text gives false.
            /// </summary>
            public bool AllowProbe;
            /// <summary>
            /// Filled only when AllowProbe is set, with the IPv4 addresses the local host name
            /// resolves to; IPv6 entries are dropped.
            /// </summary>
            public IPAddress[] ProbeAddress = new IPAddress[0];
        }

        public class CircuitBreakerServiceParameters
        {
            /// <summary>
            /// Built from CredentialsConfig; Execute fails before reading any host parameter if the
            /// configured user name or password is empty.
            /// </summary>
            public NetworkCredential AMTCredentials;
            /// <summary>
            /// Used when the port parameter is missing or not a number; any other value must lie in
            /// 1 to 65535.
            /// </summary>
            public int Port = 16992;
            /// <summary>
            /// Execute accepts 0 to 30000 for this value, with 10000 when missing or unparsable.
            /// </summary>
            public int Timeout = 10000;
        }

        public enum CircuitBreakerActions
        {
            Enable = 0,
            Disable = 1,
        }

        /// <summary>
        /// Set once when Execute starts and used as the start time of every device result, so each
        /// host's entry spans from task start, not from when that host was processed.
        /// </summary>
        private DateTime taskStartTime;

        public override T_RemoteExecutionTaskResult Execute(Hashtable t)
        {
            bool success = true;
            string message = "";

            try
            {
                taskStartTime = DateTime.Now;

                // The task ID is mandatory: a missing key raises MissingParameterException
                // (reported as 101), non-integer text raises InvalidParameterException (102), and
                // the full Int32 range means no range error can occur.
                m_taskID = ParseIntParameter(t, Keys.TASK_ID, true, -1, Int32.MinValue, Int32.MaxValue);

                //parse parameters
                CircuitBreakerTaskParameters taskParams = new CircuitBreakerTaskParameters();
                CircuitBreakerServiceParameters serviceParams = new CircuitBreakerServiceParameters();
                string[] hosts = new string[0];


                //get AMT credentials:
                if (String.IsNullOrEmpty(CredentialsConfig.Instance.AMTUserName) ||
                        String.IsNullOrEmpty(CredentialsConfig.Instance.AMTPassword))
                {
                    // Thrown before any host is touched, so missing credentials fail the whole
                    // task with code 201.
                    throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_CIRC_019", 3));
                }

                serviceParams.AMTCredentials = new NetworkCredential(CredentialsConfig.Instance.AMTUserName,
                    CredentialsConfig.Instance.AMTPassword);


                //parse hosts
                string tmpStr = ParseStringParameter(t, CBTypes.PARAM_HOSTS, false, true);
                // Empty or blank entries, such as the trailing one in "a;b;", are skipped in the
                // host loop below.
                hosts = tmpStr.Split(';');

                //parse and set allow probe flag
                tmpStr = ParseStringParameter(t, CBTypes.PARAM_ALLOW_PROBE, false, true);
                if (String.IsNullOrEmpty(tmpStr))
                {
                    tmpStr = "false";
                }
                // Trimming and ignoring case means " TRUE " also turns probing on.
                if (String.Compare(tmpStr.Trim(), "true", true) == 0)
                {
                    taskParams.AllowProbe = true;

                    try
                    {
                        //get ip address of the local host
                        string hostname = Dns.GetHostName();
                        List<IPAddress> iplist = new List<IPAddress>(Dns.GetHostEntry(hostname).AddressList);
                        List<IPAddress> v4IpList = new List<IPAddress>();
                        foreach (IPAddress ip in iplist)
                        {
                            if (ip.AddressFamily == AddressFamily.InterNetwork)
                              v4IpList.Add(ip);
                        }
              
                        if (v4IpList.Count > 0)
                        {
                          taskParams.ProbeAddress = v4IpList.ToArray();
                        }
                        else
                        {
                          // This exception is raised inside the try, so the catch below wraps it:
                          // the final message is the AG_ERR_CIRC_018 text followed by the
                          // AG_ERR_CIRC_017 text.
                          throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_CIRC_017", 3));
                        }
                    }
                    catch (Exception ex2)
                    {
                        // Any failure while resolving the local host name ends the whole task,
                        // because this rethrow leaves Execute's try block and becomes a 201
                        // result.
                        throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_CIRC_018", 3) +
                                                        ex2.Message);
                    }
                }
                else
                {
                    taskParams.AllowProbe = false;
                }


                //parse service parameters
                serviceParams.Port = ParseIntParameter(t, CBTypes.PARAM_PORT, false, 16992, 1, 65535);

                // Example: "40000" is above 30000 and differs from the default, so
                // ParseIntParameter throws; "abc" fails to parse and, the parameter being
                // optional, becomes 10000.
                serviceParams.Timeout = ParseIntParameter(t, CBTypes.PARAM_TIMEOUT, false, 10000, 0, 30000);

                // The 0 to 100 check runs before the cast, so a negative input such as -5 throws
                // instead of wrapping to a large uint.
                taskParams.PolicyPrecedence = (uint)ParseIntParameter(t, CBTypes.PARAM_POLICY_PRECEDENCE, false,
                        1, 0, 100);


                // Only one dotted IPv4 address is accepted; host names, lists or anything ValidIP
                // rejects raise an invalid-parameter error.
                tmpStr = ParseStringParameter(t, CBTypes.PARAM_ADDRESS_FILTERS, false, true);
                if (!String.IsNullOrEmpty(tmpStr))
                {
                    if (ValidIP(tmpStr))
                    {
                        taskParams.AddressFilter = new IPAddress[] { ConvertToIPAddress(tmpStr) };
                    }
                    else
                    {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_019", 3));
                    }
                }
                // Same emptiness test as above, so AllowAddress is true only when AddressFilter
                // was replaced by a valid address.
                if (!String.IsNullOrEmpty(tmpStr))
                {
                    taskParams.AllowAddress = true;
                }
                else
                {
                    taskParams.AllowAddress = false;
                }


                // Mandatory and not allowed empty: a missing key gives 101 and a blank value gives
                // 102 through ParseStringParameter.
                tmpStr = ParseStringParameter(t, CBTypes.PARAM_ACTION, true, false);
                // Case differences in the supplied action text are ignored.
                if (String.Compare(tmpStr, CBTypes.PARAM_ACTION_ENABLE, true) == 0)
                {
                    taskParams.Action = CircuitBreakerActions.Enable;
                }
                else if (String.Compare(tmpStr, CBTypes.PARAM_ACTION_DISABLE, true) == 0)
                {
                    taskParams.Action = CircuitBreakerActions.Disable;
                }
                else
                {
                    throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_CIRC_021", 3));
                }


                //initiate the manager
                CircuitBreakerManager manager = new CircuitBreakerManager(taskParams, Logger);

                
                // One manager with the same task parameters serves every host, while each host
                // gets its own service built from the shared service parameters.
                foreach (string host in hosts)
                {
                    //abort all the tasks when agent stop
                    if (StatusMachine.Instance.Status == AgentStatus.Stop)
                    {
                        // Stopping here leaves the remaining hosts without a device result, and
                        // Execute still returns Completed because no exception was raised.
                        break;
                    }

                    if (!String.IsNullOrEmpty(host.Trim()))
                    {
                        try
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("Preparing to execute circuit breaker job for host {0}", host);
                            }

                            CircuitBreakerService service = CircuitBreakerManager.CreateService(host, serviceParams);
                            String detailedMessage;
                            // The host's success flag and detailedMessage come from the manager
                            // and are passed straight into that host's device result.
                            bool succeed = manager.Execute(service, out detailedMessage);
                            SendDeviceResult(host, detailedMessage,succeed);


                            service.Dispose();
                        }
                        catch (Exception hostEx)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("Exception: {0}", hostEx.Message);
                            }

                            // A failing host is reported as failed with the exception text and the
                            // loop continues, so one bad host does not fail the task.
                            SendDeviceResult(host, hostEx.Message, false);
                        }
                    }
                }
            }
            catch (MissingParameterException ex)
            {
                // Catch order maps exceptions to status prefixes: 101 for a missing parameter, 102
                // for an invalid one, and 201 for GenericException or anything else.
                success = false;
                message = "101: " + ex.Message;
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(message);
                }
            }
            catch (InvalidParameterException ex2)
            {
                success = false;
                message = "102: " + ex2.Message;
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(message);
                }
            }
            catch (GenericException ex3)
            {
                success = false;
                message = "201: " + ex3.Message;
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(message);
                }
            }
            catch (Exception ex4)
            {
                success = false;
                message = "201: " + ex4.Message;
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(message);
                }
            }
            // Only failures outside the per-host loop reach this point as failed; per-host errors
            // were already caught and sent.
            return GenerateTaskResult(success, message);

        }


        /// <summary>
        /// Returns the trimmed text for a key, using ToString for non-string values, or null when
        /// the key is absent and not mandatory. A blank value throws only when the parameter is
        /// mandatory and allowEmpty is false; with allowEmpty true a blank mandatory value comes
        /// back as an empty string.
        /// </summary>
        private string ParseStringParameter(Hashtable parameters, string parameter, bool mandatory, bool allowEmpty)
        {
            string str = null;
            if (parameters.ContainsKey(parameter))
            {
                if (parameters[parameter] is string)
                {
                    str = (string)parameters[parameter];
                }
                else
                {
                    str = parameters[parameter].ToString();
                }

                if (str != null)
                {
                    str = str.Trim();
                }

                if (!allowEmpty)
                {
                    if (mandatory && String.IsNullOrEmpty(str))
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_001", 3) + ":" + parameter);
                }
            }
            else if (mandatory)
            {
                throw new MissingParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_002", 3) + ":" + parameter);
            }
            return str;
        }

        /// <summary>
        /// An optional parameter that is missing, blank or not an integer falls back to defaultVal,
        /// because Int32.Parse throws on the null or bad text and the catch substitutes it. The
        /// range check is skipped for a value equal to defaultVal. Example: port "70000" is above
        /// 65535 and not 16992, so AG_ERR_REMO_012 is thrown.
        /// </summary>
        private int ParseIntParameter(Hashtable parameters, string parameter, bool mandatory, int defaultVal, int min, int max)
        {
            string str = ParseStringParameter(parameters, parameter, mandatory, false);
            int val;
            try
            {
                val = Int32.Parse(str);
            }
            catch (Exception)
            {
                if (mandatory)
                {
                    throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_011", 3) + parameter);
                }
                else
                {
                    val = defaultVal;
                }
            }
            if (val < min || val > max)
            {
                if (val != defaultVal)
                {
                    throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_012", 3) + parameter);
                }
            }
            return val;
        }

        private bool ValidIP(string address)
        {

            bool valid = true;

            string strValid = "1234567890.";
            for (int i = 0; i < address.Length; i++)
            {
                if (strValid.IndexOf(address[i]) == -1)
                {
                    valid = false;
                    break;
                }
            }

            if (valid)
            {
                string[] parts = address.Split('.');
                int temp;
                if (parts.Length != 4)
                {
                    valid = false;
                }
                else
                {
                    for (int j = 0; j < parts.Length; j++)
                    {
                        if (!int.TryParse(parts[j], out temp))
                        {
                            valid = false;
                            break;
                        }
                        if (temp < 0 || temp > 255)
                        {
                            valid = false;
                            break;
                        }
                    }
                }
            }

            return valid;
        }

        private IPAddress ConvertToIPAddress(string ipaddress)
        {
            IPAddress address = null;
            String[] parsedAddresses = ipaddress.Split('.');
            if (parsedAddresses.Length == 4)
            {
                bool valid = true;
                byte[] ipv4Address = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    short temp;
                    bool success = Int16.TryParse(parsedAddresses[i], out temp);
                    if (success && (temp >= 0 && temp <= 255))
                    {
                        ipv4Address[i] = (byte)temp;
                    }
                    else
                    {
                        valid = false;
                    }

                }
                if (valid)
                {
                    address = new IPAddress(ipv4Address);
                }


            }
            return address;
        }

        /// <summary>
        /// Sends one host's outcome at once rather than storing it: a single activity result is
        /// wrapped in a task result marked "Running" and queued on DataSender under the task ID.
        /// Return code 0 with "Success" or 1 with "Failed" follows the success flag.
        /// </summary>
        private void SendDeviceResult(String host, string message, bool success)
        {

            T_ActivityResult3 activityResult = new T_ActivityResult3();
            activityResult.DeviceURI = host;
            activityResult.Message = message;
            activityResult.start_time = taskStartTime;
            activityResult.finish_time = DateTime.Now;

            if (String.IsNullOrEmpty(CredentialsConfig.Instance.AMTUserName))
            {
                activityResult.Username = RemoteExecutionTaskKeys.LOCAL_SYSTEM;
            }

            activityResult.Username = CredentialsConfig.Instance.AMTUserName;

            if (success)
            {
                activityResult.return_code = 0;
                activityResult.Status = "Success";
            }
            else
            {
                activityResult.return_code = 1;
                activityResult.Status = "Failed";
            }



            T_RemoteExecutionTaskResult taskResult =
                new T_RemoteExecutionTaskResult();
            taskResult.RemoteExecutionTaskID = m_taskID;
            taskResult.Status = "Running";
            taskResult.StatusMessage = "";
            taskResult.DeviceResults = new T_ActivityResult[] { activityResult };

            DTOResponse dtoResp =
                    new DTOResponse(new T_RemoteExecutionTaskResult[] { taskResult }, m_taskID);
            DataSender.getInstance().EnqueueForSubmit(dtoResp, m_taskID);
            
        }


        /// <summary>
        /// Fills the inherited result object: "Completed" with an empty message on success,
        /// otherwise "Failed" with the coded message such as "102: ...". DeviceResults stays null
        /// unless activityResultList has entries; SendDeviceResult never adds to that list, so
        /// per-host outcomes go out only through the queued updates.
        /// </summary>
        public T_RemoteExecutionTaskResult GenerateTaskResult(bool success, string message)
        {
            remoteExecutionTaskResult.RemoteExecutionTaskID = m_taskID;
            if (success)
            {
                remoteExecutionTaskResult.Status = "Completed";
                remoteExecutionTaskResult.StatusMessage = "";
            }
            else
            {
                remoteExecutionTaskResult.Status = "Failed";
                remoteExecutionTaskResult.StatusMessage = message;
            }

            remoteExecutionTaskResult.DeviceResults = null;
            if (activityResultList.Count > 0)
            {
                remoteExecutionTaskResult.DeviceResults =
                        (T_ActivityResult[])activityResultList.ToArray(typeof(T_ActivityResult));
            }
            return remoteExecutionTaskResult;
        }


    }

}
