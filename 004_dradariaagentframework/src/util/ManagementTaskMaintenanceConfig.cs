using System;
using System.Collections;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Xml; 

namespace dradaria.agent.framework.util
{
	/// <summary>
    /// Persists records of management task executions (scripts, automation manager tasks, backup manager tasks
    /// and windows scheduled tasks) so that they can be looked up again after the device agent restarts.
	/// </summary>
    public class ManagementTaskMaintenanceConfig
    {
        // Private constructor to force use of singleton
        private ManagementTaskMaintenanceConfig()
        {
        }

        /// <summary>
        /// IsAgent is read on every call rather than cached. Each public method therefore follows
        /// the current DeployType, while the file paths were fixed at construction.
        /// </summary>
        private static bool IsAgent()
        {
            return ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.agent; 
        }

        /// <summary>
        /// The private constructor keeps this the only instance, so the per-file lock objects are
        /// shared by every caller in the process.
        /// </summary>
        public static readonly ManagementTaskMaintenanceConfig Instance = new ManagementTaskMaintenanceConfig();

        /// <summary>
        /// There is one lock per file. It serialises threads of this process only, so another
        /// process writing the same file is not held off, and whichever Save runs last wins.
        /// </summary>
        object lockManagementRecord = new object();
        object lockAutomationRecord = new object();
        object lockBackupManagerRecord = new object();
        object lockWindowsScheduledRecord = new object();

        /// <summary>
        /// These paths are fixed once, when the singleton is built on first use of this class,
        /// because instance field initializers run inside the constructor called from the static
        /// Instance initializer. ApplianceConfig must already be usable at that point, and a later
        /// change of DeployType does not move the files.
        /// </summary>
        string managementTaskFilename = GetProgramDataPersistenceLocation(IsAgent()) + "\\ManagementTaskMaintenanceConfig.xml";
        /// <summary>
        /// Resolved against the process base directory, so the automation and backup files sit in a
        /// persistence folder beside the install folder. The management and windows scheduled task
        /// files are under ProgramData instead.
        /// </summary>
        string automationManagerTaskFilename = AppDomain.CurrentDomain.BaseDirectory + "..\\persistence\\AutomationManagerTasksMaintConfig.xml";
        string backupManagerTaskFilename = AppDomain.CurrentDomain.BaseDirectory + "..\\persistence\\BackupManagerTasksMaintConfig.xml";
        string windowsScheduledTaskFilename = GetProgramDataPersistenceLocation(IsAgent()) + "\\WindowsScheduledTasksMaintConfig.xml";

        /// <summary>
        /// The windows scheduled task file is not created here. AddWindowsScheduledTaskRecord
        /// creates it on first use, and its reader returns an empty list until then.
        /// </summary>
        public void CreateInitialFile(AgentLog logger)
        {
            CreateFileLocal(managementTaskFilename, "ManagementTasks", logger);
            CreateFileLocal(automationManagerTaskFilename, "AutomationManagerTasks", logger);
            CreateFileLocal(backupManagerTaskFilename, "BackupManagerTasks", logger);
        }

        /// <summary>
        /// Create the persistence file with an empty root element if it does not exist yet
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static bool CreateFileLocal(string fileName, string rootElementName, AgentLog logger)
        {
            // The result is true when the file already exists, without checking its contents or
            // ACL. It is false only when creating the file failed.
            bool retval = false;

            if (!File.Exists(fileName))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // The declaration is not appended, so the saved file starts with the root
                    // element, which the readers reach through FirstChild.
                    xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                    XmlNode nodeRoot = xmlDoc.CreateNode(XmlNodeType.Element, rootElementName, string.Empty);
                    xmlDoc.AppendChild(nodeRoot);

                    xmlDoc.Save(fileName);

                    // now add the security rules so that authenticated users can write to this file for agents.
                    // The debug tunnel needs to run it as Administrators in windows so debug tunnel has to add management records
                    try
                    {
                        SecurityIdentifier accountID = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                        SetRule(fileName, accountID, FileSystemRights.FullControl, AccessControlType.Allow);
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorFormat("CreateFileLocal: SetRule exception caught: filename:{0} ex:{1}", fileName, ex.Message);
                    }
                  

                    // This is still true if SetRule failed, since the file itself was written.
                    retval = true;
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("CreateFileLocal: file create exception caught: filenme:{0} ex:{1}", fileName, ex.Message);
                }
            }
            else
            {
                retval = true;
            }
            return retval;
        }        

        /// <summary>
        /// Remove the old process status info records with the remoteexectuionid passed as parm
        /// </summary>
        /// <param name="remoteexecutionid"></param>
        /// <param name="logger"></param>
        public void DeleteRecord(int remoteexecutionid, AgentLog logger)
        {
            // The path begins with the root element name, so it must match the root written when
            // the file was created.
            string name = "ManagementTasks/ManagementTaskInfo/RemoteExecutionID";
            Delete(lockManagementRecord, managementTaskFilename, name,remoteexecutionid, logger);
        }
        
        /// <summary>
        /// Remove the back up manager task status records with the remoteexectuionid passed as parm
        /// </summary>
        /// <param name="remoteexecutionid"></param>
        public bool DeleteBackupManagerTaskRecord(int remoteexecutionid, AgentLog logger)
        {
            string name = "BackupManagerTasks/BackupManagerTaskInfo/RemoteExecutionID";
            return Delete(lockBackupManagerRecord, backupManagerTaskFilename,name, remoteexecutionid, logger);
        }

        /// <summary>
        /// Remove the windows scheduled task records with the remoteexectuionid passed as parm
        /// </summary>
        /// <param name="remoteexecutionid"></param>
        public bool DeleteWindowsScheduledTaskRecord(int remoteexecutionid, AgentLog logger)
        {
            string name = "WindowsScheduledTasks/WindowsScheduledTaskInfo/RemoteExecutionID";
            return Delete(lockWindowsScheduledRecord, windowsScheduledTaskFilename, name, remoteexecutionid, logger);
        }
         
        /// <summary>
        /// Remove the Automation Manager status records with the remoteexectuionid passed as parm
        /// </summary>
        /// <param name="remoteexecutionid"></param>
        public void DeleteAutomationManagerTaskRecord(int remoteexecutionid, AgentLog logger)
        {
            string name = "AutomationManagerTasks/AutomationManagerTaskInfo/RemoteExecutionID";
            Delete(lockAutomationRecord, automationManagerTaskFilename, name, remoteexecutionid, logger);
        }
        
        /// <summary>
        /// Delete generic use
        /// </summary>
        /// <param name="lockObject"></param>
        /// <param name="filename"></param>
        /// <param name="remoteexecutionid"></param>
        /// <param name="logger"></param>
        private bool Delete(object lockObject, string fileName, string name, int remoteexecutionid, AgentLog logger)
        {

            // Only agents write these files, so on other deploy types nothing is deleted and false
            // is returned without touching the disk.
            if (!IsAgent())
            {
                return false; 
            }
            
            /* remotexpath =  ManagementTasks/ManagementTaskInfo/RemoteExecutionID */
            string xpath = "//" + name;
            lock (lockObject)
            {
                try
                {                 
                    XmlDocument doc = new XmlDocument();
                    // A missing or malformed file throws here. The catch logs it and the method
                    // returns false, which callers cannot tell apart from "record not found".
                    doc.Load(fileName);
                    
                    XmlNodeList itemList = doc.SelectNodes(xpath);
                    XmlNode itemToRemove = null;
                    if (itemList.Count > 0)
                    {
                        foreach (XmlNode cn in itemList)
                        {
                            // The stored text is compared with the id's ToString, so surrounding
                            // whitespace or leading zeros in the file prevent a match. Only the
                            // first match is removed, and duplicates left by repeated adds stay
                            // until further calls.
                            if (cn.InnerText.Equals(remoteexecutionid.ToString()))
                            {
                                itemToRemove = cn.ParentNode;
                                break;
                            }
                        }
                    }

                    if (itemToRemove != null)
                    {
                        logger.WarnFormat("ManagementTaskMaintenanceConfig: about to remove management task persistence record for task {0}", remoteexecutionid);                        
                        // RemoveChild on the root works only because every ...Info element is a
                        // direct child of the root. A match found deeper by the "//" XPath would
                        // make RemoveChild throw; the catch logs that and the method returns
                        // false.
                        doc.FirstChild.RemoveChild(itemToRemove);
                        doc.Save(fileName);
                        logger.WarnFormat("ManagementTaskMaintenanceConfig: management task persistence record for task {0} removed", remoteexecutionid);
                        return true;
                    }
                    else
                    {
                        logger.WarnFormat("ManagementTaskMaintenanceConfig: unable to find management task persistence record for task [{0}] - nothing to remove", remoteexecutionid);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    if (logger.IsErrorEnabled)
                        logger.ErrorFormat(" *** Failed to delete record. Error: {0}", ex.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// see if record exists for the task
        /// </summary>
        /// <param name="IN_remoteExecutionID"></param>
        /// <param name="IN_logger"></param>
        /// <returns></returns>
        public bool RecordExists(int IN_remoteExecutionID, AgentLog IN_logger)
        {
            // Only the management task file is read. The result is false for non-agents, or when
            // the file is missing or unreadable, because GetRecords then returns an empty list.
            ArrayList records = GetRecords(IN_logger);
            foreach (ProcessStatusInfo info in records)
            {
                if (info.RemoteExecutionID == IN_remoteExecutionID)
                {
                    return true;
                }
            }
            return false;
        }

       
        /// <summary>
        /// Add a process to the script maintenancefile. So that it can be restarted if the system reboots
        /// </summary>
        /// <param name="remoteexecutionid"></param>
        /// <param name="logger"></param>
        public void AddRecord(ProcessStatusInfo info, AgentLog logger)
        {
            // Only agents need to do this, probes kick off scripts on remote machines so they will check script status 
            // and let it finish or time it out since the probe is always running 
            if (!IsAgent())
            {
                return;
            }

            lock (lockManagementRecord)
            {
                try
                {                   
                    XmlDocument doc = new XmlDocument();                    
                    XmlNode root = null;
                    bool createdRootNode = false; 
                    if (File.Exists(managementTaskFilename))
                    {
                        // If the file exists but is not valid XML, Load throws and the record is
                        // not added. The file is never rebuilt here.
                        doc.Load(managementTaskFilename);
                        root = doc.FirstChild;
                    }
                    else
                    {
                        createdRootNode = true; 
                        // The declaration node is created but not appended, so the root element is
                        // the document's first child. Delete and the Get methods depend on that
                        // when they use FirstChild.
                        doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                        root = doc.CreateNode(XmlNodeType.Element, "ManagementTasks", string.Empty);
                        doc.AppendChild(root);
                    }

                    // The record is appended without checking for an existing RemoteExecutionID,
                    // so repeated calls leave duplicates that GetRecords and RecordExists all see.
                    XmlNode taskNode = doc.CreateNode(XmlNodeType.Element, "ManagementTaskInfo", string.Empty);
                    root.AppendChild(taskNode);
                    // AddCommonNodes catches its own errors, so a record may be saved holding only
                    // the elements written before the failure.
                    AddCommonNodes(doc, taskNode, info, logger);                                      

                    // The whole file is rewritten on every add, so each save costs more as records
                    // accumulate.
                    doc.Save(managementTaskFilename);

                    // now add the security rules so that authenticated users can write to this file for agents.
                    // The debug tunnel needs to run it as Administrators so debug tunnel has to add management records
                    if (createdRootNode)
                    {
                        try
                        {
                            SecurityIdentifier accountID = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                            SetRule(managementTaskFilename, accountID, FileSystemRights.FullControl, AccessControlType.Allow);
                        }
                        catch (Exception ex)
                        {
                            logger.ErrorFormat("AddRecord: SetRule exception caught:{0} ex:{1}", managementTaskFilename, ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("AddRecord: exception caught:{0} ex:{1}", managementTaskFilename, ex.Message);
                }
            }
        }


        /// <summary>
        /// Add nodes for needed for generic management tasks 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="root"></param>
        /// <param name="info"></param>
        /// <param name="logger"></param>
        private void AddCommonNodes(XmlDocument doc, XmlNode root, ManagementTaskMaintenanceConfig.ProcessStatusInfo info, AgentLog logger)
        {
            // A null info throws at the first element. It is logged here and the caller still
            // saves the empty record element.
            try
            {
                XmlElement e = doc.CreateElement("RemoteExecutionID");
                e.InnerText = info.RemoteExecutionID.ToString();
                root.AppendChild(e);

                e = doc.CreateElement("ProcessID");
                e.InnerText = info.ProcessID.ToString();
                root.AppendChild(e);

                e = doc.CreateElement("ExitCode");
                e.InnerText = info.ExitCode.ToString();
                root.AppendChild(e);

                e = doc.CreateElement("UserName");
                e.InnerText = info.UserName;
                root.AppendChild(e);

                e = doc.CreateElement("DeviceURI");
                e.InnerText = info.DeviceURI;
                root.AppendChild(e);

                e = doc.CreateElement("Timeout");
                e.InnerText = info.Timeout.ToString();
                root.AppendChild(e);

                e = doc.CreateElement("StartTime");
                // StartTime is a tick count written as a plain integer, so ProcessNodeForString
                // can read it back with long.Parse.
                e.InnerText = info.StartTime.ToString();
                root.AppendChild(e);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat(" *** ERROR: Failed to add common nodes: {0}", ex.Message);
            }
        }


        /// <summary>
        /// Add a process to the backup manager task  maintenancefile. So that it can be restarted if the system reboots
        /// </summary>
        /// <param name="info">all the common info for restarts</param>
        /// <param name="logger"></param>
        /// <returns>true if the record persisted to the highest degree known</returns>
        public bool AddBackupManagerTaskRecord(ManagementTaskMaintenanceConfig.BackupManagerTaskStatusInfo info, AgentLog logger)
        {
            // Only agents need to do this, probes kick off scripts on remote machines so they will check script status 
            // and let it finish or time it out since the probe is always running
            if (!IsAgent())
            {
                return false;
            }

            bool retval = false;
            lock (lockBackupManagerRecord)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNode root = null;
                    bool createdRootNode = false;
                    if (File.Exists(backupManagerTaskFilename))
                    {
                        doc.Load(backupManagerTaskFilename);
                        root = doc.FirstChild;
                    }
                    else
                    {
                        createdRootNode = true;
                        doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                        root = doc.CreateNode(XmlNodeType.Element, "BackupManagerTasks", string.Empty);
                        doc.AppendChild(root);
                    }

                    XmlNode node = doc.CreateNode(XmlNodeType.Element, "BackupManagerTaskInfo", string.Empty);
                    root.AppendChild(node);

                    AddCommonNodes(doc, node, info, logger);

                    XmlElement e;
                    e = doc.CreateElement("JobMonitorID");
                    // JobMonitorID must be non-null, because ToString on null throws and nothing
                    // is saved. The two limits below fall back to an empty element instead.
                    e.InnerText = info.JobMonitorID.ToString();
                    node.AppendChild(e);

                    e = doc.CreateElement("ResultsOutputFileUncompressedLimitSize");
                    // A null limit is written as an empty element, and GetBackupManagerTaskRecords
                    // reads it back as an empty string, not null.
                    if (info.ResultsOutputFileUncompressedLimitSize != null)
                    {
                        e.InnerText = info.ResultsOutputFileUncompressedLimitSize.ToString();
                    }
                    else
                    {
                        e.InnerText = string.Empty;
                    }
                    node.AppendChild(e);

                    e = doc.CreateElement("ResultsOutputLimitSize");
                    if (info.ResultsOutputLimitSize != null)
                    {
                        e.InnerText = info.ResultsOutputLimitSize.ToString();
                    }
                    else
                    {
                        e.InnerText = string.Empty;
                    }
                    node.AppendChild(e);

                    doc.Save(backupManagerTaskFilename);

                    // now add the security rules so that authenticated users can write to this file for agents.
                    // The debug tunnel needs to run it as Administrators so debug tunnel has to add management records
                    if (createdRootNode)
                    {
                        try
                        {
                            SecurityIdentifier accountID = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                            SetRule(backupManagerTaskFilename, accountID, FileSystemRights.FullControl, AccessControlType.Allow);
                        }
                        catch (Exception ex)
                        {
                            logger.ErrorFormat("AddBackupManagerTaskRecord: SetRule exception caught. file:{0} ex:{1}", backupManagerTaskFilename, ex.Message);
                        }
                    }

                    // This is true even when SetRule failed. Only a failure to build or save the
                    // document returns false.
                    retval = true;
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("AddBackupManagerTaskRecord exception caught. file:{0} ex:{1}", backupManagerTaskFilename, ex.Message);
                }
            }

            return retval;
        }


        /// <summary>
        /// Add a record for a windows scheduled task
        /// </summary>
        /// <param name="info"></param>
        /// <param name="logger"></param>
        public bool AddWindowsScheduledTaskRecord(ManagementTaskMaintenanceConfig.WindowsScheduledTaskStatusInfo info, AgentLog logger)
        {
            // Only agents need to do this, probes kick off scripts on remote machines so they will check script status 
            // and let it finish or time it out since the probe is always running
            if (!IsAgent())
            {
                return false;
            }

            bool retval = false;
            lock (lockWindowsScheduledRecord)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNode root = null;
                    bool createdRootNode = false;
                    if (File.Exists(windowsScheduledTaskFilename))
                    {
                        doc.Load(windowsScheduledTaskFilename);
                        root = doc.FirstChild;
                    }
                    else
                    {
                        createdRootNode = true;
                        doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                        root = doc.CreateNode(XmlNodeType.Element, "WindowsScheduledTasks", string.Empty);
                        doc.AppendChild(root);
                    }

                    XmlNode node = doc.CreateNode(XmlNodeType.Element, "WindowsScheduledTaskInfo", string.Empty);
                    root.AppendChild(node);

                    AddCommonNodes(doc, node, info, logger);

                    XmlElement e;
                    e = doc.CreateElement("WindowsScheduledTaskName");
                    // All three values must be non-null. ToString on a null throws, the outer
                    // catch logs it, nothing is saved and false is returned.
                    e.InnerText = info.WindowsScheduledTaskName.ToString();
                    node.AppendChild(e);

                    e = doc.CreateElement("OutputFileNameNotFormatted");
                    e.InnerText = info.OutputFileNameNotFormatted.ToString();
                    node.AppendChild(e);

                    e = doc.CreateElement("ErrorFileNameNotFormatted");
                    e.InnerText = info.ErrorFileNameNotFormatted.ToString();
                    node.AppendChild(e);

                    doc.Save(windowsScheduledTaskFilename);

                    // now add the security rules so that authenticated users can write to this file for agents.
                    // The debug tunnel needs to run it as Administrators so debug tunnel has to add management records
                    try
                    {
                        if (createdRootNode)
                        {
                            SecurityIdentifier accountID = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                            SetRule(windowsScheduledTaskFilename, accountID, FileSystemRights.FullControl, AccessControlType.Allow);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A null logger is tolerated in this method; most other methods call the
                        // logger without a check.
                        if (logger != null && logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("AddWindowsScheduledTaskRecord:  SetRule exception caught: file:{0} ex:{1}", windowsScheduledTaskFilename, ex.Message);
                        }
                    }

                    retval = true;
                }
                catch (Exception ex)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("AddWindowsScheduledTaskRecord: exception caught: file:{0} ex:{1}", windowsScheduledTaskFilename, ex.Message);
                    }
                }
            }

            return retval;

        }

        /// <summary>
        /// Add a process to the maintenancefile. So that it can be restarted if the system reboots
        /// </summary>
        /// <param name="remoteexecutionid"></param>
        /// <param name="logger"></param>
        public void AddAutomationManagerTaskRecord(ManagementTaskMaintenanceConfig.AutomationManagerTaskStatusInfo info, AgentLog logger)
        {
            // Only agents need to do this, probes kick off scripts on remote machines so they will check script status 
            // and let it finish or time it out since the probe is always running
            if (!IsAgent())
            {
                return; 
            }

            lock (lockAutomationRecord)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNode root = null;
                    bool createdRootNode = false; 
                    if (File.Exists(automationManagerTaskFilename))
                    {
                        doc.Load(automationManagerTaskFilename);
                        root = doc.FirstChild;
                    }
                    else
                    {
                        createdRootNode = true; 
                        doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                        root = doc.CreateNode(XmlNodeType.Element, "AutomationManagerTasks", string.Empty);
                        doc.AppendChild(root);
                    }

                    XmlNode taskNode = doc.CreateNode(XmlNodeType.Element, "AutomationManagerTaskInfo", string.Empty);
                    root.AppendChild(taskNode);

                    AddCommonNodes(doc, taskNode, info, logger);     

                    XmlElement e;
                    e = doc.CreateElement("AutomationManagerTaskID");
                    // AutomationManagerTaskID and ProvidedCredsFailed go through ToString, so a
                    // null in either throws and the record is not saved.
                    e.InnerText = info.AutomationManagerTaskID.ToString();
                    taskNode.AppendChild(e);

                    e = doc.CreateElement("AutomationManagerTaskInstanceID");
                    // Null strings are written as empty elements and come back from
                    // GetAutomationManagerTaskRecords as empty strings rather than null.
                    e.InnerText = info.AutomationManagerTaskInstanceID ?? string.Empty;
                    taskNode.AppendChild(e);

                    e = doc.CreateElement("ResultsOutputFileUncompressedLimitSize");
                    e.InnerText = info.ResultsOutputFileUncompressedLimitSize ?? string.Empty;
                    taskNode.AppendChild(e);

                    e = doc.CreateElement("ResultsOutputLimitSize");
                    e.InnerText = info.ResultsOutputLimitSize ?? string.Empty;
                    taskNode.AppendChild(e);

                    e = doc.CreateElement("ProvidedCredsFailed");
                    e.InnerText = info.ProvidedCredsFailed.ToString();
                    taskNode.AppendChild(e);
                    
                    AddCommonNodes(doc, taskNode, info, logger);                  
                    
                    doc.Save(automationManagerTaskFilename);
                    
                    // now add the security rules so that authenticated users can write to this file for agents.
                    // The debug tunnel needs to run it as Administrators so debug tunnel has to add management records
                    if (createdRootNode)
                    {
                        try
                        {
                            SecurityIdentifier accountID = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                            SetRule(automationManagerTaskFilename, accountID, FileSystemRights.FullControl, AccessControlType.Allow);
                        }
                        catch (Exception ex)
                        {
                            logger.ErrorFormat("AddAutomationManagerTaskRecord: SetRule exception caught: file:{0} ex:{1}", automationManagerTaskFilename, ex.Message);
                        }
                    }

                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("AddAutomationManagerTaskRecord exception caught: file:{0} ex:{1}", automationManagerTaskFilename, ex.Message);
                }
            }
        }

        /// <summary>
        /// Add access rule to a given security control list. 
        /// This is typically used to make sure the given account can write to the file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="account"></param>
        /// <param name="rights"></param>
        /// <param name="controlType"></param>
        private static void AddRule(string filePath, SecurityIdentifier account, FileSystemRights rights, AccessControlType controlType)
        {
            // Merges the rule into the existing ACL and keeps any other rules for the same
            // account.
            FileSecurity fSecurity = File.GetAccessControl(filePath);
            fSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
            File.SetAccessControl(filePath, fSecurity);
        }

        /// <summary>
        /// Set access rule directly.
        /// This is typically used to make sure the given account can write to the file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="account"></param>
        /// <param name="rights"></param>
        /// <param name="controlType"></param>
        private static void SetRule(string filePath, SecurityIdentifier account, FileSystemRights rights, AccessControlType controlType)
        {
            FileSecurity fSecurity = File.GetAccessControl(filePath);
            // ResetAccessRule removes every existing access rule for this account, including any
            // deny, and leaves only the new one. AddRule below merges instead.
            fSecurity.ResetAccessRule(new FileSystemAccessRule(account, rights, controlType));
            File.SetAccessControl(filePath, fSecurity);
        }


        /// <summary>
        /// Get the list of records
        /// </summary>
        /// <returns></returns>
        public ArrayList GetRecords(AgentLog logger)
        {
            ArrayList allrecords = new ArrayList();

            if (!IsAgent())
            {
                return allrecords;
            }

            // file may not exist yet
            if (!File.Exists(managementTaskFilename))
            {
                return allrecords;
            }

            lock (lockManagementRecord)
            {
                try
                {                    
                    XmlDocument doc = new XmlDocument();                  
                    doc.Load(managementTaskFilename);
                    // Every child of the root is treated as one record whatever its name, and each
                    // of its children is offered to ProcessNodeForString.
                    XmlNodeList nodeList = doc.FirstChild.ChildNodes;
                    if (nodeList.Count != 0)
                    {
                        //iterate through all the information tasks
                        foreach (XmlNode cn in nodeList)
                        {
                            ProcessStatusInfo info = new ProcessStatusInfo();
                            XmlNodeList iList = cn.ChildNodes;
                            foreach (XmlNode n in iList)
                            {
                                ProcessNodeForString(info, n, logger);                              
                            }
                            allrecords.Add(info);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A load failure yields the empty list, so callers cannot tell a failed read
                    // from a file with no records.
                    logger.Warn("ManagementTaskMaintenanceConfig:GetRecords failed", ex);
                }
                return allrecords;
            }
        }


        /// <summary>
        /// Get string values from node for generic use
        /// </summary>
        /// <param name="info"></param>
        /// <param name="cn"></param>
        /// <param name="logger"></param>
        private void ProcessNodeForString(ProcessStatusInfo info, XmlNode cn, AgentLog logger)
        {
            try
            {
                // Unknown element names are ignored here, so task-specific elements pass through
                // and the subtype readers handle them.
                if (cn.Name.Equals("RemoteExecutionID"))
                {
                    // A value that fails to parse leaves the field at its default of 0 and is
                    // logged. The record's other elements are still read, because each element is
                    // handled in its own call.
                    info.RemoteExecutionID = int.Parse(cn.InnerText);
                }
                else if (cn.Name.Equals("ProcessID"))
                {
                    info.ProcessID = int.Parse(cn.InnerText);
                }
                else if (cn.Name.Equals("StartTime"))
                {
                    info.StartTime = long.Parse(cn.InnerText);
                }
                else if (cn.Name.Equals("DeviceURI"))
                {
                    info.DeviceURI = cn.InnerText;
                }
                else if (cn.Name.Equals("Timeout"))
                {
                    info.Timeout = int.Parse(cn.InnerText);
                }
                else if (cn.Name.Equals("UserName"))
                {
                    info.UserName = cn.InnerText;
                }
                else if (cn.Name.Equals("ExitCode"))
                {
                    info.ExitCode = int.Parse(cn.InnerText);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat(" *** ERROR: Failed to process node for string: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Get the list of records for automation manager tasks
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAutomationManagerTaskRecords(AgentLog logger)
        {
            ArrayList allrecords = new ArrayList();
            if (!IsAgent())
            {
                return allrecords;
            }

            // file may not exist yet
            if (!File.Exists(automationManagerTaskFilename))
            {
                return allrecords;
            }

            lock (lockAutomationRecord)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(automationManagerTaskFilename);
                    XmlNodeList nodeList = doc.FirstChild.ChildNodes;
                    if (nodeList.Count != 0)
                    {
                        //iterate through all the information tasks
                        foreach (XmlNode cn in nodeList)
                        {
                            // Create a new ProcessStatusInfo record and fill it in
                            AutomationManagerTaskStatusInfo info = new AutomationManagerTaskStatusInfo();
                            XmlNodeList iList = cn.ChildNodes;
                            foreach (XmlNode n in iList)
                            {
                                // Common and task-specific elements have distinct names, so each
                                // child matches at most one branch. If a name repeats within a
                                // record, the last occurrence wins.
                                ProcessNodeForString(info, n, logger);              
                                if (n.Name.Equals("AutomationManagerTaskID"))
                                {
                                    info.AutomationManagerTaskID = n.InnerText;
                                }
                                if (n.Name.Equals("AutomationManagerTaskInstanceID"))
                                {
                                    info.AutomationManagerTaskInstanceID = n.InnerText;
                                }
                                if (n.Name.Equals("ResultsOutputFileUncompressedLimitSize"))
                                {
                                    info.ResultsOutputFileUncompressedLimitSize = n.InnerText;
                                }
                                if (n.Name.Equals("ResultsOutputLimitSize"))
                                {
                                    info.ResultsOutputLimitSize = n.InnerText;
                                }               
                                if (n.Name.Equals("ProvidedCredsFailed"))
                                {
                                    info.ProvidedCredsFailed = n.InnerText;
                                }

                            }
                            allrecords.Add(info);
                        }

                    }
                }
                catch (Exception ex)
                {
                    logger.Warn("ManagementTaskMaintenanceConfig:GetRecords failed", ex);
                }
                return allrecords;
            }
        }

        /// <summary>
        /// Get the list of records for windows scheduled tasks
        /// </summary>
        /// <returns></returns>
        public ArrayList GetWindowsTaskSchedulerTaskRecords(AgentLog logger)
        {
            ArrayList allrecords = new ArrayList();
            if (!IsAgent())
            {
                return allrecords;
            }

            // file may not exist yet
            if (!File.Exists(windowsScheduledTaskFilename))
            {
                return allrecords;
            }

            lock (lockWindowsScheduledRecord)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(windowsScheduledTaskFilename);
                    XmlNodeList nodeList = doc.FirstChild.ChildNodes;
                    if (nodeList.Count != 0)
                    {
                        //iterate through all the information tasks
                        foreach (XmlNode cn in nodeList)
                        {
                            // Create a new ProcessStatusInfo record and fill it in
                            WindowsScheduledTaskStatusInfo info = new WindowsScheduledTaskStatusInfo();
                            XmlNodeList iList = cn.ChildNodes;
                            foreach (XmlNode n in iList)
                            {
                                ProcessNodeForString(info, n, logger);
                                if (n.Name.Equals("WindowsScheduledTaskName"))
                                {
                                    info.WindowsScheduledTaskName = n.InnerText;
                                }
                                if (n.Name.Equals("OutputFileNameNotFormatted"))
                                {
                                    info.OutputFileNameNotFormatted = n.InnerText;
                                }
                                if (n.Name.Equals("ErrorFileNameNotFormatted"))
                                {
                                    info.ErrorFileNameNotFormatted = n.InnerText;
                                }
                            }
                            allrecords.Add(info);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // A null logger is tolerated here, and on failure the list is returned empty.
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat(" *** ERROR *** Failed to wet windows task scheduler task records. Error: {0}", ex.Message);
                    }
                }
                return allrecords;
            }
        }

        /// <summary>
        /// Get the records for the backup manager
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        public ArrayList GetBackupManagerTaskRecords(AgentLog logger)
        {
            ArrayList allrecords = new ArrayList();
            if (!IsAgent())
            {
                return allrecords;
            }

            // file may not exist yet
            if (!File.Exists(backupManagerTaskFilename))
            {
                return allrecords;
            }

            lock (lockBackupManagerRecord)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(backupManagerTaskFilename);
                    XmlNodeList nodeList = doc.FirstChild.ChildNodes;
                    if (nodeList.Count != 0)
                    {
                        //iterate through all the information tasks
                        foreach (XmlNode cn in nodeList)
                        {
                            // Create a new ProcessStatusInfo record and fill it in
                            BackupManagerTaskStatusInfo info = new BackupManagerTaskStatusInfo();
                            XmlNodeList iList = cn.ChildNodes;
                            foreach (XmlNode n in iList)
                            {
                                // The common fields are filled by the shared parser first. Only
                                // the backup-specific elements are matched below.
                                ProcessNodeForString(info, n, logger);
                                if (n.Name.Equals("JobMonitorID"))
                                {
                                    info.JobMonitorID = n.InnerText;
                                }
                                if (n.Name.Equals("ResultsOutputFileUncompressedLimitSize"))
                                {
                                    info.ResultsOutputFileUncompressedLimitSize = n.InnerText;
                                }
                                if (n.Name.Equals("ResultsOutputLimitSize"))
                                {
                                    info.ResultsOutputLimitSize = n.InnerText;
                                }
                            }
                            allrecords.Add(info);
                        }

                    }
                }
                catch (Exception ex)
                {
                    logger.Warn("GetBackupManagerTaskRecords:GetRecords failed", ex);
                }
                return allrecords;
            }
        }


        private static string GetProgramDataPersistenceLocation(bool isAgent)
        {
            try
            {                
                //CSIDL_COMMON_APPDATA
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);                
                string folder = "";
                // Agents and probes use separate ProgramData folders, so records written under one
                // deploy type are not seen by the other.
                if (isAgent)
                {
                    folder = Path.Combine(path, "BranoVik Technologies\\Windows Agent\\persistence");
                }
                else
                {
                    folder = Path.Combine(path, "BranoVik Technologies\\Windows Software Probe\\persistence");
                }

                // create the directory if it doesn't exist
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                    DirectoryInfo dInfo = new DirectoryInfo(folder);

                    // Authenticated users gets full rights (since info is writen as system/admin and read as user)
                    DirectorySecurity security = dInfo.GetAccessControl();
                    SecurityIdentifier accountID = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                    security.AddAccessRule(new FileSystemAccessRule(accountID, FileSystemRights.FullControl, AccessControlType.Allow));
                }

                return folder;
            }
            catch (Exception )
            {
                return "";
            }
        }

        #region

        /// <summary>
        /// Holds the fields common to every persisted record; each subclass adds its own elements
        /// to the same record element. The element names written by AddCommonNodes must stay in
        /// step with those matched in ProcessNodeForString.
        /// </summary>
        [Serializable]
        public class ProcessStatusInfo
        {
            private int remoteexecutionid;
            private int processid;
            private string deviceUri;
            private string userName;
            private int timeout;
            private int exitCode;
            private long startTimeInTicks;

            public int Timeout
            {
                get { return timeout; }
                set { timeout = value; }
            }


            public string UserName
            {
                get { return userName; }
                set { userName = value; }
            }

            public int RemoteExecutionID
            {
                get { return remoteexecutionid; }
                set { remoteexecutionid = value; }
            }

            public long StartTime
            {
                get { return startTimeInTicks; }
                set { startTimeInTicks = value; }
            }

            public int ProcessID
            {
                get { return processid; }
                set { processid = value; }
            }

            public string DeviceURI
            {
                get { return deviceUri; }
                set { deviceUri = value; }
            }

            public int ExitCode
            {
                get { return exitCode; }
                set { exitCode = value; }
            }
        }// end ProcessStatusInfo

        /// <summary>
        /// Object to store data for a windows scheduled task execution
        /// </summary>
        [Serializable]
        public class WindowsScheduledTaskStatusInfo : ProcessStatusInfo
        {
            private string m_windowsScheduledTaskName;
            private string m_outputFileNameNotFormatted; 
            private string m_errorFileNameNotFormatted;

            public string ErrorFileNameNotFormatted
            {
                get { return m_errorFileNameNotFormatted; }
                set { m_errorFileNameNotFormatted = value; }
            }
            
            public string OutputFileNameNotFormatted
            {
                get { return m_outputFileNameNotFormatted; }
                set { m_outputFileNameNotFormatted = value; }
            }
            

            public string WindowsScheduledTaskName
            {
                get { return m_windowsScheduledTaskName; }
                set { m_windowsScheduledTaskName = value; }
            }

        }

     

        /// <summary>
        /// Object to store data for backup managaer scheduled execution that need  not be delivered 
        /// </summary>
        [Serializable]
        public class BackupManagerTaskStatusInfo : ProcessStatusInfo
        {
            private string m_backupManagerTaskID;
            private string m_resultsOutputFileUncompressedLimitSize;
            private string m_resultsOutputLimitSize;

            public string JobMonitorID
            {
                get { return m_backupManagerTaskID; }
                set { m_backupManagerTaskID = value; }
            }

            public string ResultsOutputLimitSize
            {
                get { return m_resultsOutputLimitSize; }
                set { m_resultsOutputLimitSize = value; }
            }

            public string ResultsOutputFileUncompressedLimitSize
            {
                get { return m_resultsOutputFileUncompressedLimitSize; }
                set { m_resultsOutputFileUncompressedLimitSize = value; }
            }            

        }

        /// <summary>
        /// This is the automation manager record. Its extra fields are all strings, persisted and
        /// read back as text.
        /// </summary>
        [Serializable]
        public class AutomationManagerTaskStatusInfo : ProcessStatusInfo
        {
            private string automationManagerTaskID;
            private string automationManagerTaskInstanceID;
            private string resultsOutputFileUncompressedLimitSize;
            private string resultsOutputLimitSize;
            private string providedCredsFailed;

            public string ProvidedCredsFailed
            {
                get { return providedCredsFailed; }
                set { providedCredsFailed = value; }
            } 

            public string ResultsOutputLimitSize
            {
                get { return resultsOutputLimitSize; }
                set { resultsOutputLimitSize = value; }
            }

            public string ResultsOutputFileUncompressedLimitSize
            {
                get { return resultsOutputFileUncompressedLimitSize; }
                set { resultsOutputFileUncompressedLimitSize = value; }
            }

            public string AutomationManagerTaskID
            {
                get { return automationManagerTaskID; }
                set { automationManagerTaskID = value; }
            }

            public string AutomationManagerTaskInstanceID
            {
                get { return automationManagerTaskInstanceID; }
                set { automationManagerTaskInstanceID = value; }
            }

        }

        #endregion
    }
}
