// Stands in for the SIS repository library's reader of the GenericFiles catalog, which is not in
// the tree. It reads GenericFiles.xml in a folder, the shape GenericFileContentHelper reads too:
//   <GenericFiles TimeStamp="n">
//     <Range Name="..." MinimumVersion="a.b.c.d" MaximumVersion="a.b.c.d"><GenericFile ... /></Range>
//   </GenericFiles>
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SISRepository.Xmls
{
    /// <summary>
    /// A range of agent versions and the name of its part of the catalog.
    /// </summary>
    public class GenericFilesRange
    {
        public string Name;
        public Version MinimumVersion;
        public Version MaximumVersion;
    }

    /// <summary>
    /// The catalog GenericFiles.xml of a folder, read when constructed; a missing file throws.
    /// </summary>
    public class GenericFilesXml
    {
        private readonly XElement root;

        public GenericFilesXml(string folder)
        {
            root = XElement.Load(Path.Combine(folder, "GenericFiles.xml"));
        }

        /// <summary>
        /// The catalog's TimeStamp attribute; 0 without one.
        /// </summary>
        public long TimeStamp
        {
            get { return (long?)root.Attribute("TimeStamp") ?? 0; }
        }

        public GenericFilesRange[] RangeGet()
        {
            return root.Elements("Range").Select(range => new GenericFilesRange
            {
                Name = (string)range.Attribute("Name"),
                MinimumVersion = new Version((string)range.Attribute("MinimumVersion")),
                MaximumVersion = new Version((string)range.Attribute("MaximumVersion"))
            }).ToArray();
        }
    }
}
