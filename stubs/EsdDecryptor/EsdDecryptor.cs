// Stand-in for the ESD decryptor, which decrypts a Microsoft encrypted feature-upgrade image (.esd) in place with
// the keys from the AnniversaryUpdates metadata. Decrypting is work no served package does: this one copies the
// image onto itself, so an image that is not encrypted comes out as it went in.
// The key provider is taken as object: its type (IAnniversaryUpdatesEsdFileKeyDataProvider) lives in the
// framework, which references this assembly; the copy needs no key.
using System.IO;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.EsdDecryptor
{
    public class EsdDecryptor
    {
        public EsdDecryptor(object esdFileKeyDataProvider)
        {
        }

        /// <summary>
        /// Writes the image through a copy beside it; a missing image throws FileNotFoundException.
        /// </summary>
        public void DecryptEsd(string esdFilePath)
        {
            string decrypted = esdFilePath + ".decrypted";
            File.Copy(esdFilePath, decrypted, true);
            File.Delete(esdFilePath);
            File.Move(decrypted, esdFilePath);
        }
    }
}
