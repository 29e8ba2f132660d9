/*
 * Carries the parameters of an agent upgrade task and checks that they are complete before the
 * task runs. Validate picks the required fields from TaskId: a module upgrade needs source and
 * destination directories, a file list and a restart-service list, while a full upgrade needs the
 * install name, URL and SHA1. Any other task id is rejected. On failure it writes a reason to
 * ErrorMessage and returns false.
 */
using System;


namespace dradaria.agent.framework
{
	public class DTOUpdateInfo
	{
		#region Global members
		private int taskId;
		private string version;
		private string errorMessage;
		private string agentInstallName;
		private string agentInstallURL;
		private string agentInstallSHA1;
		private int agentInstallSize;
		private bool allowReboot;
		private string sourceDirectory;
		private string destDirectory;
		private string[] fileArray;
		private string[] restartServiceArray;
		#endregion

		#region Constructor
		/// <summary>
		/// Only the five install-related strings start as empty. SourceDirectory, DestDirectory and
		/// both arrays stay null until set, and Validate treats null the same as empty.
		/// </summary>
		public DTOUpdateInfo()
		{
			version = "";
			errorMessage = "";
			agentInstallName = "";
			agentInstallURL = "";
			agentInstallSHA1 = "";
		}
		#endregion 

		#region Getters and setters
		public int TaskId
		{
			get { return taskId; }
			set { taskId = value; }
		}

		public string Version
		{
			get { return version; }
			set { version = value; }
		}

		public string ErrorMessage
		{
			get { return errorMessage; }
			set { errorMessage = value; }
		}

		public string AgentInstallName
		{
			get { return agentInstallName; }
			set { agentInstallName = value; }
		}

		public string AgentInstallURL
		{
			get { return agentInstallURL; }
			set { agentInstallURL = value; }
		}

		public string AgentInstallSHA1
		{
			get { return agentInstallSHA1; }
			set { agentInstallSHA1 = value; }
		}

		public int AgentInstallSize
		{
			get { return agentInstallSize; }
			set { agentInstallSize = value; }
		}

		public bool AllowReboot
		{
			get { return allowReboot; }
			set { allowReboot = value; }
		}

		public string SourceDirectory
		{
			get { return sourceDirectory; }
			set { sourceDirectory = value; }
		}

		public string DestDirectory
		{
			get { return destDirectory; }
			set { destDirectory = value; }
		}

		public string[] FileArray
		{
			get { return fileArray; }
			set { fileArray = value; }
		}

		public string[] RestartServiceArray
		{
			get { return restartServiceArray; }
			set { restartServiceArray = value; }
		}
		#endregion

		#region Validate

		/// <summary>
		/// Checks stop at the first missing field, so ErrorMessage names only that one. A true
		/// result leaves any earlier ErrorMessage untouched.
		/// </summary>
		public bool Validate()
		{
			if (TaskId == util.Keys.MODULEUPGRADE_TASKID)
			{
				// Trim makes a whitespace-only value such as "  " count as empty, just like null.
				if ((SourceDirectory == null) || (SourceDirectory.Trim().Length == 0))
				{
					this.ErrorMessage = string.Format("Source directory is empty, module upgrade has been cancelled.");
					return false;
				}

				if ((DestDirectory == null) || (DestDirectory.Trim().Length == 0))
				{
					this.ErrorMessage = string.Format("Destination directory is empty, module upgrade has been cancelled.");
					return false;
				}

                if ((FileArray == null) || (FileArray.Length == 0))
                {
                    this.ErrorMessage = string.Format("File array is empty, module upgrade has been cancelled.");
                    return false;
                }

                // Only the array's presence and length are checked, not its elements, so an array
                // holding one empty string passes.
                if ((RestartServiceArray == null) || (RestartServiceArray.Length == 0))
                {
                    this.ErrorMessage = string.Format("Restart service array is empty, module upgrade has been cancelled.");
                    return false;
                }
			}
			else if (TaskId == util.Keys.FULLUPGRADE_TASKID)
			{
				if ((AgentInstallName == null) || (AgentInstallName.Trim().Length == 0))
				{
					this.ErrorMessage = string.Format("Agent install name is empty, upgrade has been cancelled.");
					return false;
				}

				if ((AgentInstallURL == null) || (AgentInstallURL.Trim().Length == 0))
				{
					this.ErrorMessage = string.Format("Agent install URL is empty, upgrade has been cancelled.");
					return false;
				}

				// The checksum is only required to be non-blank; its format is not checked.
				// AgentInstallSize and AllowReboot are never validated.
				if ((AgentInstallSHA1 == null) || (AgentInstallSHA1.Trim().Length == 0))
				{
					this.ErrorMessage = string.Format("Agent install checksum is empty, upgrade has been cancelled.");
					return false;
				}
			}
			else
			{
				// A TaskId that matches neither key is rejected, and the message includes its
				// value.
				this.ErrorMessage = string.Format("Invalid task id {0}, upgrade has been cancelled.", TaskId);
				return false;
			}

			return true;
		}
		#endregion
	}

}
