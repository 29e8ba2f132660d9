/*
 * Holds one product category and its parent chain as a linked list that ends at a root whose
 * Parent is null. Equals compares Id and Name ordinally at each level and walks both chains
 * together, so two chains match only with the same length and matching levels.
 */
using System;
using System.Xml.Serialization;

namespace dradaria.agent.framework.PatchManagement.Objects
{
  [Serializable]
  public class ProductMetadata
  {
    private string _name;
    private string _id;
    private ProductMetadata _parent;

    public bool Equals(ProductMetadata pm)
    {
      if (pm == null)
      {
        return false;
      }

      if (String.CompareOrdinal(Id, pm.Id) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(Name, pm.Name) != 0)
      {
        return false;
      }

      if (Parent == null)
      {
        if (pm.Parent == null)
        {
          return true;
        }
        return false;
      }

      return Parent.Equals(pm.Parent);
    }

    #region For Getting Installed Patch Status

    [XmlElement("Name")]
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    [XmlElement("Id")]
    public string Id
    {
      get { return _id; }
      set { _id = value; }
    }

    [XmlElement("Parent")]
    public ProductMetadata Parent
    {
      get { return _parent; }
      set { _parent = value; }
    }

    #endregion
  }
}
