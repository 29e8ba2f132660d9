using System;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate.EsdDecryptor
{
    /// <summary>
    /// Wraps a failure while reading the encryption data of the ESD file; the original exception is
    /// kept as the inner exception.
    /// </summary>
    public class EsdReadException : Exception
    {
        public EsdReadException(Exception innerException)
            : base("Exception when reading from ESD file: ", innerException) { }
    }
}
