/*
 * Describes one installer download: its URL, SHA-1 checksum and size, all kept as strings and
 * mapped to XML elements of those names.
 */
using System;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    [Serializable()]
  public class InstallerFile
  {
    #region private

    protected string _url;
    protected string _sha1Checksum;
    /// <summary>
    /// Size is text rather than a number, so any parsing falls to whoever reads it.
    /// </summary>
    protected string _size;

    #endregion private

    #region ctors

    public InstallerFile()
    {
    }

    /// <summary>
    /// Reads the other object's fields directly, so all three values are copied as they are; a null
    /// argument throws NullReferenceException.
    /// </summary>
    public InstallerFile(InstallerFile installerFile)
    {
      _url = installerFile._url;
      _sha1Checksum = installerFile._sha1Checksum;
      _size = installerFile._size;
    }

    #endregion ctors

    #region public

    [System.Xml.Serialization.XmlElementAttribute("URL")]
    public string URL
    {
      get { return _url; }
      set { _url = value; }
    }
    [System.Xml.Serialization.XmlElementAttribute("SHA1Checksum")]
    public string SHA1Checksum
    {
      get { return _sha1Checksum; }
      set { _sha1Checksum = value; }
    }
    [System.Xml.Serialization.XmlElementAttribute("Size")]
    public string Size
    {
      get { return _size; }
      set { _size = value; }
    }

    #endregion public
  }
}
