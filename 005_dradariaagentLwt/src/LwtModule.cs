/*
 * Handles an LWT task. It reads integrationCode from the task parameters, picks the matching
 * status handler and runs a local install check. Only the EDR code is supported; a missing or
 * unknown code throws, and the catch logs the stack trace. The check result is not returned:
 * Execute returns null on every path, so the state reaches others only through what
 * CheckInstallStatus persists.
 */
using System;
using System.Collections;
using dradaria.agent.framework;
using log4net;

namespace dradaria.agent.Lwt
{
    public class LwtModule : NBaseModule, ILwtModule
    {
        public LwtModule()
        {
            Type type = this.GetType();
            Logger = new AgentLog(LogManager.GetLogger(type));
            moduleName = "LwtModule.dll";
        }
        public override DTOResponse Execute(DTORequest dtoRequest)
        {
            try
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("*******************************************************************");
                    Logger.DebugFormat("STARTING to get LWT Status. TaskID: {0}", dtoRequest.TaskID);
                    Logger.Debug("*******************************************************************");
                }

                Hashtable ht = dtoRequest.getTaskParameter();
                string integrationCode = string.Empty;

                // A value that is present but not a string makes the cast throw, and the catch
                // logs it like a missing code.
                if (ht.Contains("integrationCode")) // LWT integration code
                {
                    integrationCode = (string)ht["integrationCode"];
                }
                else
                {
                    throw new InvalidOperationException("Cannot retrieve LWT integration code value for property integrationCode.");
                }

                ILwtStatusHandler lwtStatusHandler;
                switch (integrationCode)
                {
                    case LwtKeys.LWT_EDR:
                        // A new handler is created for each task. Its gate starts open, so a
                        // pending state set through another instance does not block this check.
                        lwtStatusHandler = new EDRStatusHandler();
                        break;
                    default:
                        throw new InvalidOperationException("Operation type is not supported. LWT integration type is unknown.");
                }

                // Runs the helper and persists the derived state without sending it; the returned
                // state is ignored.
                lwtStatusHandler.CheckInstallStatus();
                
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("*******************************************************************");
                    Logger.DebugFormat("FINISHED to get LWT Status. TaskID: {0}", dtoRequest.TaskID);
                    Logger.Debug("*******************************************************************");
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    // Only the stack trace is logged here, not the exception message.
                    Logger.ErrorFormat(" *** ERROR *** Failed during Execute TaskID: {0}, Validation Failed: {1}", dtoRequest.TaskID, e.StackTrace);
                }
            }
            return null;
        }
    }
}
