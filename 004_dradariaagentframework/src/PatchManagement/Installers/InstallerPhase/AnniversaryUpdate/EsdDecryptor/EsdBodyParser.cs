/*
 * Reads size bytes from offset in an open ESD file stream and loads them as an XML document.
 */
namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate.EsdDecryptor
{
    using System.IO;
    using System.Xml.Linq;

    public static class EsdBodyParser
    {
        public static XDocument Parse(FileStream esdFileStream, long offset, ulong size)
        {
            esdFileStream.Position = offset;
            // The reader is left undisposed, since disposing it would also close the caller's
            // stream.
            var br = new BinaryReader(esdFileStream);
            var body = br.ReadBytes((int)size);
            var ms = new MemoryStream(body);

            var doc = XDocument.Load(ms);
            ms.Close();
            return doc;
        }
    }
}
