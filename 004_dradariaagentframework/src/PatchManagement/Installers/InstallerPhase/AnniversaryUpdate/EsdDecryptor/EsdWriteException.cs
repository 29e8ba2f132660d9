/*
 * Wraps a failure while writing an ESD file, keeping the original exception as its inner
 * exception.
 */
using System;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate.EsdDecryptor
{
    public class EsdWriteException : Exception
    {
        public EsdWriteException(Exception innerException)
            : base("Exception when writing to ESD file: ", innerException) { }
    }
}
