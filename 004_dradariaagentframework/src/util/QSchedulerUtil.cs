/*
 * Turns agent task requests and patch actions into Quartz jobs and triggers, and removes them
 * again. AddTask2QSchedule reads the request's task parameters (expiry, boot delay, rerun delay,
 * last run or created time, local-agent flag). It then passes each schedule entry to
 * GenerateTrigger, which picks a simple or cron trigger, may push the start past a delay after
 * system boot, and may add a one-shot rerun for a recurring run missed since the last one. All
 * triggers of a task are scheduled in one call on the QuartzExtended singleton, with job name
 * equal to task ID and job group equal to task type. Patch jobs use the fixed group
 * "BranovikPatch" and take either a cron expression or a single UTC time.
 */
using dradaria.agent.framework.serverproxy;
using Quartz;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using log4net;
using QTaskScheduler;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Keeps no state besides the logger; the scheduling methods all work through
    /// QuartzExtended.Instance, so that singleton has to be usable before any of them is called.
    /// </summary>
    public static class QSchedulerUtil
    {
        private static AgentLog Logger =
            new AgentLog(LogManager.GetLogger(typeof(QSchedulerUtil)), null, null);

        /// <summary>
        /// Keys of the JobDataMap entries put on every job created here; task jobs store the task
        /// ID text and the DTORequest, while patch jobs store the action string under both keys.
        /// </summary>
        public const string JobDataMap_TaskID = "taskid";
        public const string JobDataMap_DTORequest = "request";

        public const int QUARTZ_EXPIRY_EXCEPTION = 100;

        /// <summary>
        /// Add a task to quartz schedule with checking if task in progress
        /// </summary>
        /// <param name="request"></param>
        /// <param name="TaskType"></param>
        /// <returns></returns>
        public static bool AddTask2QSchedule(DTORequest request, string TaskType)
        {
            // Passes checkIfInProgress as true, so a task whose trigger group is currently paused
            // is skipped and false is returned.
            return AddTask2QSchedule(request, TaskType, true);
        }

        /// <summary>
        /// Add a task to quartz schedule
        /// </summary>
        /// <param name="request"></param>
        /// <param name="TaskType"></param>
        /// <param name="checkIfInProgress"></param>
        /// <returns></returns>
        public static bool AddTask2QSchedule(DTORequest request, string TaskType, bool checkIfInProgress)
        {
            string JobName = null;

            try
            {
                // The task ID text is used as the job name and also as the trigger group of every
                // trigger GenerateTrigger builds, which is the group IsInprogress looks at.
                JobName = request.TaskID.ToString();
                if (checkIfInProgress && IsInprogress(JobName, TaskType))
                {
                    if (Logger.IsDebugEnabled) Logger.DebugFormat("TaskID: {0} AddTask2QSchedule() skiped due to In-progress state detection.", request.TaskID);
                    return false;
                }

                // Must run before the trigger loop because it may replace request.Schedules with a
                // single run-once entry.
                CheckIfD2DTaskIsInProgress(request, JobName);

                // Job group is the task type, so the same task ID can exist once per task type.
                JobDetail tReq = new JobDetail(JobName, TaskType, typeof(QTask));
                tReq.JobDataMap.Add(JobDataMap_TaskID, JobName);
                tReq.JobDataMap.Add(JobDataMap_DTORequest, request);

                List<Trigger> CTrigger = new List<Trigger>();
                Trigger NTrigger = null;

                // Trigger names are numbered per schedule entry, e.g. "Cron:1", "Cron:2"; a rerun
                // trigger for entry 1 is named "Cron:1im".
                int CronCounter = 1;
                string TriggerId;
                Hashtable TaskParameter = request.getTaskParameter();

                // Defaults: -1 marks an unset boot delay or rerun delay, and expiry 0 turns off
                // catch-up misfire handling and the missed-run check. Int32.TryParse writes 0 on
                // failure, so a non-numeric value becomes 0, not the default, e.g. expiry "abc"
                // gives 0.
                int delayAfterBootUpSecs = -1;
                int expiry = 0;
                int taskDelayPriorToRerun = -1;
                DateTime? lastRunTime = null;

                string tmp;
                if (TaskParameter.ContainsKey(Keys.TASK_EXPIRY))
                {
                    tmp = TaskParameter[Keys.TASK_EXPIRY].ToString();
                    Int32.TryParse(tmp, out expiry);
                    Logger.DebugFormat("TaskID:{0}, Expiry rerun: {1}", JobName, expiry);
                }

                // The boot delay is read only when expiry is non-zero; with expiry 0 it stays -1
                // and GenerateTrigger never waits after boot.
                if (TaskParameter.ContainsKey(Keys.TASK_DELAY_AFTER_BOOTUP) && expiry != 0)
                {
                    tmp = TaskParameter[Keys.TASK_DELAY_AFTER_BOOTUP].ToString();
                    Int32.TryParse(tmp, out delayAfterBootUpSecs);
                    Logger.DebugFormat("TaskID:{0}, Delay after reboot: {1}", JobName, delayAfterBootUpSecs);
                }

                // If this key is absent, -1 reaches GenerateTrigger, and a rerun trigger then
                // starts one second before the missed fire time.
                if (TaskParameter.ContainsKey(Keys.TASK_DELAY_PRIOR_TORERUN))
                {
                    tmp = TaskParameter[Keys.TASK_DELAY_PRIOR_TORERUN].ToString();
                    Int32.TryParse(tmp, out taskDelayPriorToRerun);
                    Logger.DebugFormat("TaskID:{0}, Delay Prior to rerun: {1}", JobName, taskDelayPriorToRerun);
                }

                if (TaskParameter.ContainsKey(Keys.TASK_LAST_RUN_TIME))
                {
                    tmp = TaskParameter[Keys.TASK_LAST_RUN_TIME].ToString();
                    // DateTime.Parse throws on text it cannot read; that exception lands in the
                    // catch below and the task is reported as Expired.
                    lastRunTime = DateTime.Parse(tmp);
                    Logger.DebugFormat("TaskID:{0}, Task last run time: {1}", JobName, tmp);
                }

                // The created time stands in for the last run time only when no last run time was
                // given, so a new task is still checked for a run missed since creation.
                if (lastRunTime == null && TaskParameter.ContainsKey(Keys.TASK_CREATED_TIME))
                {
                    string tmp2 = TaskParameter[Keys.TASK_CREATED_TIME].ToString();
                    lastRunTime = DateTime.Parse(tmp2);
                    Logger.DebugFormat("TaskID:{0}, Task last run time is null, using created time: {1}", JobName, tmp2);
                }

                // Defaults to true when the key is absent, but an unreadable value turns it off
                // because bool.TryParse writes false on failure.
                bool useLocalAgent = true;
                if (TaskParameter.ContainsKey(Keys.TASK_USE_LOCAL_AGENT))
                    bool.TryParse(TaskParameter[Keys.TASK_USE_LOCAL_AGENT].ToString(), out useLocalAgent);

                foreach (DTO_Request_Schedule NSchedule in request.Schedules)
                {
                    TriggerId = string.Format("Cron:{0}", CronCounter);

                    Trigger CReRunTrigger = null;
                    // Returns the main trigger and may also set CReRunTrigger through the ref
                    // argument; it starts as null for each entry so a rerun from one entry does
                    // not carry into the next.
                    NTrigger = GenerateTrigger(NSchedule, TriggerId, JobName, TaskType, delayAfterBootUpSecs,
                                               expiry, taskDelayPriorToRerun,
                                               lastRunTime, ref CReRunTrigger, useLocalAgent);


                    // The rerun trigger goes into the list ahead of the main trigger of the same
                    // entry.
                    if (CReRunTrigger != null)
                    {
                        Logger.DebugFormat("TaskID:{0}, Add rerun trigger. Trigger name: {1}", JobName, TriggerId);
                        CTrigger.Add(CReRunTrigger);
                    }

                    if (NTrigger != null)
                    {
                        Logger.DebugFormat("TaskID:{0}, Add trigger. Trigger name: {1}", JobName, TriggerId);
                        CTrigger.Add(NTrigger);
                    }

                    CronCounter++;
                }

                // GenerateTrigger always returns a trigger, so the list is empty only when
                // request.Schedules has no entries; then nothing is scheduled and false is
                // returned.
                if (CTrigger.Count > 0)
                {
                    // The job and all of its triggers are handed over in one call.
                    QuartzExtended.Instance.ScheduleJob(tReq, CTrigger.ToArray());
                    if (Logger.IsDebugEnabled) Logger.DebugFormat("TaskID:{0},AddTask2QSchedule(): Added to QScheduler ", JobName);
                }
                else
                {
                    Logger.WarnFormat("TaskID:{0},AddTask2QSchedule(): Missing Schedule info ", JobName);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above, such as a bad date text or a scheduling
                // failure, is sent to the server as an Expired result, and the method still
                // returns true.
                ReportExpiredStatus(request.TaskID, ex);
                return true;
            }
            return true;
        }


        /// <summary>
        /// Add and simple (run once) patch task to single Quartz job & trigger
        /// </summary>
        /// <param name="action"></param>
        /// <param name="scheduleUtc"></param>
        /// <returns></returns>
        public static bool AddPatchSimpleTask2QSchedule(String action, DateTime scheduleUtc)
        {
            // The action string is both the job name and the JobDataMap payload; no DTORequest is
            // involved.
            String jobName = action;
            
            try
            {
                if (IsInprogress(jobName, "BranovikPatch"))
                {
                    if (Logger.IsDebugEnabled) Logger.DebugFormat("TaskID: {0} AddPatchSimpleTask2QSchedule() skiped due to In-progress state detection.", jobName);
                    return false;
                }

                JobDetail tReq = new JobDetail(jobName, "BranovikPatch", typeof(QTask));
                tReq.JobDataMap.Add(JobDataMap_TaskID, jobName);
                tReq.JobDataMap.Add(JobDataMap_DTORequest, jobName);


                String triggerName = "BranovikPatch_" + action + "_Trigger";
                // One-shot trigger at the given UTC time; if that time is missed, the misfire
                // instruction reschedules it to fire now.
                SimpleTrigger tra = new SimpleTrigger(triggerName, "BranovikPatch", scheduleUtc);
                tra.JobName = jobName;
                tra.JobGroup = "BranovikPatch";
                tra.MisfireInstruction = MisfireInstruction.SimpleTrigger.RescheduleNowWithExistingRepeatCount;
                QuartzExtended.Instance.ScheduleJob(tReq, tra);

                if (Logger.IsDebugEnabled) Logger.DebugFormat("TaskID:{0},AddPatchSimpleTask2QSchedule(): Added to QScheduler ", jobName);
            }
            catch (Exception)
            {
                // Any exception gives false without logging.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add a patch task as a single Quartz job & trigger, patch downloads and installation handled in one task 
        /// </summary>
        /// <param name="action"></param>
        /// <param name="schedule"></param>
        /// <param name="startEventUtc">Next start time of task in UTC</param>
        /// <returns></returns>
        public static bool AddPatchTask2QSchedule(String action, String schedule, out DateTime? startEventUtc)
        {
            // Stays null whenever false is returned, because it is assigned only as the last step
            // of the try.
            startEventUtc = null;
            String jobName = action;

            try
            {
                if (IsInprogress(jobName, "BranovikPatch"))
                {
                    if (Logger.IsDebugEnabled) Logger.DebugFormat("TaskID: {0} AddPatchTask2QSchedule() skiped due to In-progress state detection.", jobName);
                    return false;
                }

                
                JobDetail tReq = new JobDetail(jobName, "BranovikPatch", typeof(QTask));
                tReq.JobDataMap.Add(JobDataMap_TaskID, jobName);
                tReq.JobDataMap.Add(JobDataMap_DTORequest, jobName);

                String triggerName = "BranovikPatch_" + action + "_Trigger";
                // The cron expression is parsed here, so an invalid schedule string throws and the
                // method returns false; the DoNothing misfire instruction drops missed fires and
                // waits for the next one.
                CronTrigger tra = new CronTrigger(triggerName, "BranovikPatch", jobName, "BranovikPatch", schedule);
                tra.MisfireInstruction = MisfireInstruction.CronTrigger.DoNothing;
                QuartzExtended.Instance.ScheduleJob(tReq, tra);

                if (Logger.IsDebugEnabled) Logger.DebugFormat("TaskID:{0},AddPatchTask2QSchedule(): Added to QScheduler ", jobName);

                // Read from the trigger after it has been scheduled and handed back to the caller
                // as the next start time.
                startEventUtc = tra.GetNextFireTimeUtc();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns an exception from QuartzExtended.ScheduleNextScanTime into a logged error and a
        /// false result.
        /// </summary>
        public static bool ScheduleNextScanTime (string jobName, string jobGroup, Double scanInterval)
        {
            try
            {
                QuartzExtended.Instance.ScheduleNextScanTime(jobName, jobGroup, scanInterval);
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat(" *** ERROR *** Failed to schedule next scan time for job name: {0} job group: {1} scan interval: {2}. Error: {3}", jobName, jobGroup, scanInterval, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the methods around it, this call has no try block, so exceptions reach the
        /// caller.
        /// </summary>
        public static DateTime? GetJobNextScanTimeUTC(string jobname, string TaskType)
        {
            return QuartzExtended.Instance.GetJobsNextScanTimeUTC(jobname, TaskType);
        }

        /// <summary>
        /// Check if the task is an D2D task and if it is in persistence list.
        /// If true and the task is in progress as a recovery point export or D2D backup, then change the schedule to run once with 15 mins delay
        /// as we want to resume the waiting status D2D task asap to update status.
        /// </summary>
        /// <param name="request">Task request</param>
        /// <param name="JobName">task ID</param>
        private static void CheckIfD2DTaskIsInProgress(DTORequest request, string JobName)
        {
            try
            {
                bool isInPersistenceQueue = false;
                // Records of backup-manager tasks; the task counts as persisted when one record's
                // RemoteExecutionID text equals the job name.
                ArrayList remoteExecutionTasks = ManagementTaskMaintenanceConfig.Instance.GetBackupManagerTaskRecords(Logger);

                foreach (ManagementTaskMaintenanceConfig.BackupManagerTaskStatusInfo controlDataMap in remoteExecutionTasks)
                {
                    if (controlDataMap.RemoteExecutionID.ToString().Equals(JobName))
                    {
                        isInPersistenceQueue = true;
                        break;
                    }
                }

                if (isInPersistenceQueue)
                {
                    // All three comparisons ignore case. A null TaskStatusSendByDMS or
                    // RemoteExecutionType throws here, and the catch below then leaves the
                    // schedules as received.
                    if (request.TaskStatusSendByDMS.Equals(dradaria.agent.framework.serverproxy.RemoteExecutionTaskKeys.REMOTE_EXECUTION_TASK_IN_PROGRESS, StringComparison.OrdinalIgnoreCase)
                        && (request.RemoteExecutionType.Equals(dradaria.agent.framework.serverproxy.RemoteExecutionTaskKeys.RECOVERY_POINT_EXPORT, StringComparison.OrdinalIgnoreCase)
                        || request.RemoteExecutionType.Equals(dradaria.agent.framework.serverproxy.RemoteExecutionTaskKeys.D2D_BACKUP, StringComparison.OrdinalIgnoreCase)))
                    {
                        string scheduleType = Keys.SCHEDULER_RUN_ONCE;
                        string scheduleValue = string.Empty;
                        // Example: called at 10:00 UTC, this gives a run-once entry expiring at
                        // 10:15 UTC. GenerateTrigger turns it into a simple trigger starting about
                        // five seconds after now (or after the boot delay) and ending at 10:15.
                        DateTime scheduleExpiry = DateTime.UtcNow.AddMinutes(15d);
                        DTO_Request_Schedule schedule = new DTO_Request_Schedule(scheduleType, scheduleValue, scheduleExpiry);
                        request.Schedules = new DTO_Request_Schedule[] { schedule };

                        Logger.InfoFormat(" *** NOTE *** Resetting schedule for the task with ID: {0} and TYPE: {1} Time in UTC: {2} ", JobName, request.RemoteExecutionType, scheduleExpiry.ToString());
                    } 
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so AddTask2QSchedule goes on with the original
                // schedules.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat(" *** ERROR: Failed to check if D2D task is in the persistence list. Error: {0}", e.Message);
            }
        }

        /// <summary>
        /// Builds one line with start and end times converted to local time and the misfire name.
        /// The cron expression is appended only for cron triggers, and a failure reading it is
        /// ignored so the line is still logged.
        /// </summary>
        private static void DumpTrigger(string description, Trigger tr)
        {
            string sz = string.Format("Name:{0} JobName:{1} StartTime(local):{2} EndTime(local):{3} Misfire:{4}",
                        tr.Name, tr.JobName, tr.StartTimeUtc.ToLocalTime(), tr.EndTimeUtc != null ? tr.EndTimeUtc.Value.ToLocalTime().ToString() : "null",
                        QuartzMisfireToString(tr.MisfireInstruction));

            try
            {
                if (tr is CronTrigger)
                {
                    CronTrigger ct = (CronTrigger)tr;
                    string sz2 = string.Format(" cron:{0}", ct.CronExpressionString);

                    sz += sz2;
                }

            }
            catch (Exception) { }

            if (Logger.IsInfoEnabled) Logger.InfoFormat("DumpTrigger: {0}, {1}", description, sz);
        }

        /// <summary>
        /// Names three misfire values; any value without a case gives an empty string in the log
        /// line.
        /// </summary>
        private static string QuartzMisfireToString(int misfire)
        {
            string res = string.Empty;

            switch (misfire)
            {
                case MisfireInstruction.InstructionNotSet:
                    res = "InstructionNotSet";
                    break;

                case MisfireInstruction.SimpleTrigger.FireNow:
                    res = "FireOnceNow";
                    break;

                case MisfireInstruction.CronTrigger.DoNothing:
                    res = "DoNothing";
                    break;
            }

            return res;
        }

        /// <summary>
        /// Picks the trigger for one schedule entry. A run-once entry gets a simple trigger, an
        /// entry with an expiry gets a cron trigger bounded by that expiry, and any other entry
        /// gets an open-ended cron trigger. A recurring entry without expiry may also get a
        /// one-shot rerun trigger through CReRunTrigger. Run-once or run-once-later entries whose
        /// time has passed but which have not expired are then swapped for an immediate simple
        /// trigger.
        /// </summary>
        private static Trigger GenerateTrigger(DTO_Request_Schedule NSchedule, string TriggerId, string JobName, string TaskType,
                                                int delayAfterBootUpSecs, int expiry, int taskDelayPriorToRerun, 
                                                DateTime? lastRunTime, ref Trigger CReRunTrigger, bool useLocalAgent)
        {
            bool bIsRecurring = NSchedule.ScheduleType.Equals(Keys.SCHEDULER_RECURRING, StringComparison.OrdinalIgnoreCase);
            bool bIsRunOnce = NSchedule.ScheduleType.Equals(Keys.SCHEDULER_RUN_ONCE, StringComparison.OrdinalIgnoreCase);
            bool bIsRunOnceLater = NSchedule.ScheduleType.Equals(Keys.SCHEDULER_RUN_ONCE_LATER, StringComparison.OrdinalIgnoreCase);

            Trigger NTrigger = null;

            DateTime dtWhenToKick = DateTime.UtcNow;
            bool bOverrideCSVDelayValue = false;

            // Take system boot time and compare with last RunOnce tim and kick-in if agent was re-boot
            DateTime dtSysStartTmUTC = Utility.GetSystemStartupTime(Logger);
            // Example: booted at 10:00:00 with a delay of 300 seconds and called at 10:02:00, the
            // kick time moves to 10:05:00; called at 10:06:00, it stays at now and nothing is
            // overridden.
            if (useLocalAgent)
            {
                dtSysStartTmUTC = dtSysStartTmUTC.ToUniversalTime();

                if (delayAfterBootUpSecs > 0 && (dtSysStartTmUTC.AddSeconds(delayAfterBootUpSecs) > dtWhenToKick))
                {
                    dtWhenToKick = dtSysStartTmUTC.AddSeconds(delayAfterBootUpSecs);
                    bOverrideCSVDelayValue = true;

                    Logger.DebugFormat("GenerateTrigger: TaskID:{0}, StartAfterReboot: {1}, ", JobName, dtWhenToKick.ToString());
                }
            }
            
            if (bIsRunOnce)
            {
                Logger.DebugFormat("GenerateTrigger: TaskID:{0} SCHEDULER_RUN_ONCE", JobName);
                NTrigger = new SimpleTrigger();
                NTrigger.Name = TriggerId;
                NTrigger.Group = JobName;
                NTrigger.JobName = JobName;
                NTrigger.JobGroup = TaskType;
                NTrigger.StartTimeUtc = dtWhenToKick.AddSeconds(5); //fire NOW
                if (NSchedule.ScheduleExpiry != null)
                    NTrigger.EndTimeUtc = NSchedule.ScheduleExpiry.Value.ToUniversalTime();
                // A non-zero expiry asks Quartz to fire a missed start at once; with expiry 0 no
                // misfire instruction is set.
                NTrigger.MisfireInstruction = expiry == 0 ? MisfireInstruction.InstructionNotSet : MisfireInstruction.SimpleTrigger.FireNow;

                DumpTrigger("SCHEDULER_RUN_ONCE", NTrigger);
            }
            else if (NSchedule.ScheduleExpiry != null)
            {
                Logger.DebugFormat("GenerateTrigger: TaskID:{0} ScheduleExpiry", JobName);
                // Cron trigger active from the kick time until the expiry; a non-zero expiry lets
                // one missed fire run at once, while expiry 0 drops missed fires.
                NTrigger = new CronTrigger(TriggerId, JobName, JobName, TaskType, dtWhenToKick, NSchedule.ScheduleExpiry.Value.ToUniversalTime(), NSchedule.ScheduleValue);
                NTrigger.MisfireInstruction = expiry == 0 ? MisfireInstruction.CronTrigger.DoNothing : MisfireInstruction.CronTrigger.FireOnceNow;
                DumpTrigger("ScheduleExpiry", NTrigger);
            }
            else
            {
                // Check for missed runs due to expiry:
                if (bIsRecurring && lastRunTime != null)
                {
                    Logger.DebugFormat("GenerateTrigger: TaskID:{0} SCHEDULER_RECURRING", JobName);
                    DateTime laRunTime = lastRunTime.Value;
                    // Used only to work out the first fire time after the last run; this trigger
                    // is never scheduled.
                    Trigger lastTrigger = new CronTrigger(TriggerId, JobName, JobName, TaskType, laRunTime, null, NSchedule.ScheduleValue);
                    DateTime? nextRunAfterLast = lastTrigger.GetFireTimeAfter(laRunTime);
                    var dtNowUTC = DateTime.UtcNow;

                    if (Logger.IsDebugEnabled) Logger.DebugFormat("GenerateTrigger: checking for missed execution. lastRunTime(local):{0} nextRunTimeAfterLast(local):{1}", laRunTime.ToLocalTime(), nextRunAfterLast.HasValue? nextRunAfterLast.Value.ToLocalTime().ToString():null);

                    if (expiry != 0)
                    {
                        // Only the first fire after the last run is checked, so several missed
                        // fires still give a single rerun. Example: daily cron at 02:00, last run
                        // yesterday 02:00, now 09:00, rerun delay 60 gives a rerun starting today
                        // at 02:01.
                        if (nextRunAfterLast.HasValue && nextRunAfterLast.Value > laRunTime && nextRunAfterLast.Value < dtNowUTC)
                        {
                            if (Logger.IsDebugEnabled) Logger.Debug("GenerateTrigger: there should have been an execution since the last");
                            DateTime nextRuntimeAfterLastRunTimeUTC = nextRunAfterLast.Value.AddSeconds(taskDelayPriorToRerun);
                            if (Logger.IsDebugEnabled) Logger.DebugFormat("FEB26 GenerateTrigger: adjusted nextRuntimeAfterLastRunTimeUTC: {0}", nextRuntimeAfterLastRunTimeUTC);

                            CReRunTrigger = new SimpleTrigger();

                            CReRunTrigger.Name = TriggerId + "im";
                            CReRunTrigger.Group = JobName;
                            CReRunTrigger.JobName = JobName;
                            CReRunTrigger.JobGroup = TaskType;
                            CReRunTrigger.StartTimeUtc = nextRuntimeAfterLastRunTimeUTC;
                            // ScheduleExpiry is always null in this branch, so the rerun trigger
                            // has no end time.
                            CReRunTrigger.EndTimeUtc = NSchedule.ScheduleExpiry;
                            CReRunTrigger.MisfireInstruction = MisfireInstruction.SimpleTrigger.FireNow;

                            DumpTrigger("RerunTrigger", CReRunTrigger);
                        }
                    }
                    else
                    {
                        if (Logger.IsDebugEnabled) Logger.Debug("JUN10 GenerateTrigger: no expiry so not checked for missed executions");
                    }
                }


                // After a recent reboot the cron trigger starts only at the delayed kick time;
                // otherwise its start is left to the cron constructor's defaults.
                if (bOverrideCSVDelayValue)
                {
                    NTrigger = new CronTrigger(TriggerId, JobName, JobName, TaskType, dtWhenToKick, null, NSchedule.ScheduleValue);
                    NTrigger.MisfireInstruction = expiry == 0 ? MisfireInstruction.CronTrigger.DoNothing : MisfireInstruction.CronTrigger.FireOnceNow;

                    DumpTrigger("useRebootDelaytime", NTrigger);
                }
                else
                {
                    Logger.DebugFormat("GenerateTrigger: Create Trigger: TaskID:{0}, Name:{1} TaskType:{2} ScheduleValue:{3}", JobName, JobName, TaskType, NSchedule.ScheduleValue);
                    NTrigger = new CronTrigger(TriggerId, JobName, JobName, TaskType, NSchedule.ScheduleValue);
                    NTrigger.MisfireInstruction = expiry == 0 ? MisfireInstruction.CronTrigger.DoNothing : MisfireInstruction.CronTrigger.FireOnceNow;

                    DumpTrigger("Not reboot delay", NTrigger);
                }
            }

            //special case
            if (bIsRunOnce || bIsRunOnceLater)
            {
                if (NSchedule.ScheduleExpiry != null)
                { 
                    if (NSchedule.ScheduleExpiry.Value.ToUniversalTime() > DateTime.UtcNow)
                    {
                        DateTime? fireTimeAfter = NTrigger.GetFireTimeAfter(dtWhenToKick);
                        // Compared in local time: a cron trigger with no fire time after the kick
                        // time, or one already past, is replaced so the task runs now instead of
                        // never.
                        if (fireTimeAfter == null || fireTimeAfter.Value.ToLocalTime() < DateTime.Now)
                        {
                            NTrigger = new SimpleTrigger();
                            NTrigger.Name = TriggerId;
                            NTrigger.Group = JobName;
                            NTrigger.JobName = JobName;
                            NTrigger.JobGroup = TaskType;
                            NTrigger.StartTimeUtc = dtWhenToKick.AddSeconds(5); //fire NOW
                            NTrigger.EndTimeUtc = NSchedule.ScheduleExpiry.Value.ToUniversalTime(); // End when expired
                            NTrigger.MisfireInstruction = expiry == 0 ? MisfireInstruction.InstructionNotSet : MisfireInstruction.SimpleTrigger.FireNow;

                            Logger.DebugFormat("TaskID: {0} RunOnceLater task received with TimeToRun in the past and not expired, Asking to Run NOW", JobName);
                            DumpTrigger("SCHEDULER_RUN_ONCE_LATER", NTrigger);
                        }
                    }
                }
            }
            return NTrigger;
        }

        /// <summary>
        /// TaskType is not used; the task counts as in progress when the trigger group named after
        /// the job is paused, and every task trigger built here uses that group.
        /// </summary>
        private static bool IsInprogress(string JobName, string TaskType)
        {
            return QuartzExtended.Instance.Scheduler.IsTriggerGroupPaused(JobName);
        }

        /// <summary>
        /// Deletes the job only when both arguments are usable and logs the result at warn level.
        /// Invalid arguments and exceptions are only logged, so the method never throws.
        /// </summary>
        public static void RemoveTaskFromQSchedule(DTORequest request, string taskType)
        {
            try
            {
                if (request != null && !String.IsNullOrEmpty(taskType))
                {
                    string jobName = request.TaskID.ToString();
                    // DeleteJobIfExists reports whether a job was found and deleted; the result is
                    // only logged.
                    bool res = QuartzExtended.Instance.DeleteJobIfExists(jobName, taskType);

                    if (Logger != null && Logger.IsWarnEnabled)
                    { 
                        Logger.WarnFormat("Removeing task from quartz schedule. Job name: [ {0} ] Task type: [ {1} ] Delete job if exists result: [ {2} ]", jobName, taskType, res);
                    }

                }
                else
                {
                    if (Logger != null && Logger.IsErrorEnabled)
                    {
                        Logger.Error(" *** ERROR *** Failed to remove task from quartz schedule. Invalid parameters have been provided.");

                        if (request == null)
                        {
                            Logger.Error(" *** ERROR *** DTORequest (request object was null).");
                        }

                        if (String.IsNullOrEmpty(taskType))
                        {
                            Logger.Error(" *** ERROR *** Task type was null or empty.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (Logger != null && Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat(" *** ERROR *** Failed to remove task from quartz schedule. Error: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Returns true whenever DeleteJob does not throw, whether or not a job existed; an
        /// exception is logged as a warning and gives false.
        /// </summary>
        public static bool RemovePatchTaskFromQSchedule(String jobName)
        {
            try
            {
                QuartzExtended.Instance.Scheduler.DeleteJob(jobName, "BranovikPatch");
                return true;
            }
            catch (Exception e)
            {
                Logger.WarnFormat("TaskID:{0}, RemoveTaskFromQSchedule() Exception: {1}", jobName, e);
            }

            return false;
        }

        /// <summary>
        /// Builds a one-element result with status "Expired" and the exception message, then queues
        /// it for the server through DataSender. Nothing here catches errors, so an exception
        /// thrown in this method leaves AddTask2QSchedule's catch block.
        /// </summary>
        private static void ReportExpiredStatus(Int32 TaskID, Exception ex)
        {
            T_RemoteExecutionTaskResult tresult = new T_RemoteExecutionTaskResult();
            Logger.WarnFormat("TaskID:{0},ReportExpiredStatus() Exception: {1}", TaskID, ex);
            tresult.RemoteExecutionTaskID = TaskID;
            tresult.Status = "Expired";
            tresult.StatusMessage = ex.Message;
            T_RemoteExecutionTaskResult[] tresults = new T_RemoteExecutionTaskResult[] { tresult };
            DTOResponse modReq = new DTOResponse(tresults, TaskID);
            rpc.DataSender.getInstance().EnqueueForSubmit(modReq, TaskID);
        }

    }
    /// <summary>
    /// Holds a schedule type, a cron string and an optional expiry in public fields set by the
    /// constructor; nothing here checks their values.
    /// </summary>
    public class QScheduleObj
    {
        public string ScheduleType, CronString;
        public DateTime? ExpiryDtTm;
        public QScheduleObj(string _ScheduleType, string _CronString, DateTime? _ExpiryDtTm)
        {
            ScheduleType = _ScheduleType;
            CronString = _CronString;
            ExpiryDtTm = _ExpiryDtTm;
        }
    }
}
