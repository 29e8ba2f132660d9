/*
 * Process-wide singleton that lets this framework reach two operations implemented elsewhere:
 * callers set the delegate targets, and GetDTORequest and UpdateProfilesConfig forward to them.
 * Each target must be assigned before its forwarding method is called; otherwise that method
 * throws a plain Exception.
 */
using System;

namespace dradaria.agent.framework
{
    public class TaskRequestTableAdapter
    {
        private static readonly TaskRequestTableAdapter instance = 
            new TaskRequestTableAdapter();
        public delegate DTORequest GetDTORequestDelegate(int taskID);
        public delegate void UpdateProfilesConfigDelegate();

        private GetDTORequestDelegate getDTORequestDelegateTarget;
        private UpdateProfilesConfigDelegate updateProfilesConfigDelegateTarget;

        private TaskRequestTableAdapter()
        {
        }

        public static TaskRequestTableAdapter Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Write-only; a new assignment replaces the earlier target, and assigning null makes
        /// GetDTORequest throw.
        /// </summary>
        public GetDTORequestDelegate GetDTORequestDelegateTarget
        {
            set
            {
                getDTORequestDelegateTarget = value;
            }
        }

        public DTORequest GetDTORequest(int taskID)
        {
            if (getDTORequestDelegateTarget != null)
            {
                // The task id is passed through unchanged, and the delegate's result is returned
                // as it is.
                return getDTORequestDelegateTarget(taskID);
            }
            else
            {
                throw new Exception("GetDTORequestDeleagate has not been set");
            }
        }
        
        public UpdateProfilesConfigDelegate UpdateProfilesConfigDelegateTarget
        {
            set
            {
                updateProfilesConfigDelegateTarget = value;
            }
        }

        public void UpdateProfilesConfig()
        {
            if (updateProfilesConfigDelegateTarget != null)
            {
                // Runs synchronously on the caller's thread; exceptions from the target propagate
                // to the caller.
                updateProfilesConfigDelegateTarget();
            }
            else
            {
                throw new Exception("GetRunGetConfigProfilesDelegate has not been set");
            }
        }
    }
}
