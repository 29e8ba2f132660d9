namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase
{
    public interface IInstallerPhaseFunctionProvider
    {
        //Directory Functions
        /// <summary>
        /// Creates a directory in the specified path
        /// </summary>
        /// <param name="pathToCreate">The full path of the directory including the directory to create</param>
        /// <returns>True if the directory is successfully created</returns>
        bool CreateDirectory(string pathToCreate);
        /// <summary>
        /// Removes a directory in the specified path
        /// </summary>
        /// <param name="pathToRemove">The full path of the directory including the directory to remove</param>
        /// <returns>True if the directory is successfully removed</returns>
        bool RemoveDirectory(string pathToRemove);

        //File Functions
        /// <summary>
        /// Removes a file in the specified path
        /// </summary>
        /// <param name="pathToRemove">The full path of the file to remove</param>
        /// <returns>True if the file is successfully removed</returns>
        bool RemoveFile(string pathToRemove);
        /// <summary>
        /// Runs a process using the format: [process] [arg0 [, arg1, [arg2]]] eg. cmd /C [1] [0]
        /// </summary>
        /// <param name="command">Process to run</param>
        /// <param name="timeoutMiliseconds">milliseconds to wait for process to complete</param>
        /// <param name="argumentFormat">The format to use to construct the process argument</param>
        /// <param name="arguments">Params argument</param>
        /// <returns>True if the process is successfully executed</returns>
        bool RunProcess(string command, int timeoutMiliseconds, string argumentFormat, params string[] arguments);
        /// <summary>
        /// Moves the file in the specified source to the specified destination
        /// </summary>
        /// <param name="moveSource">The file to move</param>
        /// <param name="moveDestination">The new location to move the file to</param>
        /// <returns>True if the file is successfully moved</returns>
        bool MoveFile(string moveSource, string moveDestination);
        /// <summary>
        /// Checks if a file exists in the specified path
        /// </summary>
        /// <param name="path">The location of the file to check</param>
        /// <returns>True if the file exists</returns>
        bool CheckFile(string path);
        /// <summary>
        /// Checks if the drive can contain the specified size requirement
        /// </summary>
        /// <param name="requiredSizeinGb">The required size of the drive in GB</param>
        /// <returns>True if enough space is available</returns>
        bool CheckAvailableDiskSize(int requiredSizeinGb);
        /// <summary>
        /// Consumers infer meaning only from this name; no contract is documented here.
        /// </summary>
        bool GetRebootRequiredFlag();
        void InitiatePreInstallReboot(string patchGuid);
        /// <summary>
        /// Decrypts a Microsoft encrypted file (.esd)
        /// </summary>
        /// <param name="esdFilePath">Relative path(containing the directory and file name) of the esd file.</param>
        /// <returns>True if decryption is successfull</returns>
        bool DecryptEsd(string esdFilePath);

    }

    /// <summary>
    /// T is the context shared by Execute and CleanUp for one phase.
    /// </summary>
    public interface IInstallerPhase<T>
    {
        /// <summary>
        /// Execute the specified actions for the particular installer's phase
        /// </summary>
        bool Execute(T context);
        /// <summary>
        /// Cleans up the temporary files created during the Execution
        /// </summary>
        void CleanUp(T context);
        /// <summary>
        /// Gets the current state of the phase
        /// </summary>
        /// <returns>The state of the phase</returns>
        InstallerPhaseState GetState();
    }

    /// <summary>
    /// Values follow the phase lifecycle; Created is the default (zero) value of this enum.
    /// </summary>
    public enum InstallerPhaseState
    {
        Created,
        ExecuteCompleted,
        CleanedUp
    }
}
