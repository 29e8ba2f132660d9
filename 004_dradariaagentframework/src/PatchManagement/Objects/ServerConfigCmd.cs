/*
 * Turns the server's configuration array into a tree of ConfigItem objects and answers approval
 * queries over it. Every query reads only the first top-level item's children. Each child's first
 * value is its action (Install, Uninstall, Declined, NotApproved or NoApproval), Key1 is the
 * identifier returned, Key2 parsed as a boolean marks it immediate, and children whose Info2
 * equals Mngr.Rejected are left out. The Get methods return identifiers in the children's order,
 * and the matching Count methods return how many there are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using dradaria.agent.framework.PatchManagement.Managers;
using PatchDataObject = dradaria.agent.framework.serverproxy.T_Config;

namespace dradaria.agent.framework.PatchManagement.Objects
{
  public class ServerConfigCmd
  {
    private List<ConfigItem> _commandList;

    /// <summary>
    /// Leaves the command list null, so CommandList must be assigned before any query, or the query
    /// throws.
    /// </summary>
    public ServerConfigCmd()
    {
    }

    /// <summary>
    /// A null or empty array gives an empty list, and then every query returns zero or an empty
    /// list.
    /// </summary>
    public ServerConfigCmd(PatchDataObject[] configArray)
    {
      _commandList = new List<ConfigItem>();

      if (configArray != null && configArray.Length > 0)
      {
        foreach (PatchDataObject pdo in configArray)
        {
          _commandList.Add(new ConfigItem(pdo));
        }
      }
    }

    public int GetInstallCount()
    {
      int count = 0;

      // The guard covers only the list and the first item's children; each child still needs a
      // non-null Values list with at least one entry, since Values[0] is read for every child.
      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        count = _commandList[0].ComplexValues.Count(item => item.Values[0] == "Install" && item.Info2 != Mngr.Rejected);
      }

      return count;
    }

    public int GetInstallImmediateCount()
    {
      int count = 0;

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        // Convert.ToBoolean accepts "True" or "False" in any case and treats null as false, but
        // other text throws FormatException. It runs first, so a bad Key2 on any child, not only
        // install items, fails the whole count.
        count = _commandList[0].ComplexValues.Count(item => Convert.ToBoolean(item.Key2) && item.Values[0] == "Install" && item.Info2 != Mngr.Rejected);
      }

      return count;
    }

    public int GetUninstallCount()
    {
      int count = 0;

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        count = _commandList[0].ComplexValues.Count(item => item.Values[0] == "Uninstall" && item.Info2 != Mngr.Rejected);
      }

      return count;
    }

    public int GetUninstallImmediateCount()
    {
      int count = 0;

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        count = _commandList[0].ComplexValues.Count(item => Convert.ToBoolean(item.Key2) && item.Values[0] == "Uninstall" && item.Info2 != Mngr.Rejected);
      }

      return count;
    }

    public int GetDeclineCount()
    {
      int count = 0;

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        count = _commandList[0].ComplexValues.Count(item => item.Values[0] == "Declined" && item.Info2 != Mngr.Rejected);
      }

      return count;
    }

    public int GetNotApprovedCount()
    {
      int count = 0;

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        count = _commandList[0].ComplexValues.Count(item => item.Values[0] == "NotApproved" && item.Info2 != Mngr.Rejected);
      }

      return count;
    }

    public List<string> GetInstall()
    {
      var result = new List<string>();

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        // Duplicated Key1 values are all kept, so the list can hold the same identifier more than
        // once.
        result.AddRange(_commandList[0].ComplexValues.Where(item => item.Values[0] == "Install" && item.Info2 != Mngr.Rejected).Select(item => item.Key1));
      }

      return result;
    }

    public List<string> GetInstallImmediate()
    {
      var result = new List<string>();

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        result.AddRange(_commandList[0].ComplexValues.Where(item => Convert.ToBoolean(item.Key2) && item.Values[0] == "Install" && item.Info2 != Mngr.Rejected).Select(item => item.Key1));
      }

      return result;
    }

    public List<string> GetUninstall()
    {
      var result = new List<string>();

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        result.AddRange(_commandList[0].ComplexValues.Where(item => item.Values[0] == "Uninstall" && item.Info2 != Mngr.Rejected).Select(item => item.Key1));
      }

      return result;
    }

    public List<string> GetUninstallImmediate()
    {
      var result = new List<string>();

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        // Also requires exactly one value, so an uninstall child that carries extra values is not
        // returned here.
        result.AddRange(_commandList[0].ComplexValues
         .Where(item => Convert.ToBoolean(item.Key2) && item.Values.Count == 1 && item.Values[0] == "Uninstall" && item.Info2 != Mngr.Rejected)
          .Select(item => item.Key1));
      }

      return result;
    }

    public List<string> GetDeclined()
    {
      var result = new List<string>();

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        result.AddRange(_commandList[0].ComplexValues.Where(item => item.Values[0] == "Declined" && item.Info2 != Mngr.Rejected).Select(item => item.Key1));
      }

      return result;
    }

    public List<string> GetNotApproved()
    {
      var result = new List<string>();

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        result.AddRange(_commandList[0].ComplexValues.Where(item => item.Values[0] == "NotApproved" && item.Info2 != Mngr.Rejected).Select(item => item.Key1));
      }

      return result;
    }

    /// <summary>
    /// NoApproval is an action string of its own, counted apart from NotApproved.
    /// </summary>
    public List<string> GetNoApproval()
    {
      var result = new List<string>();

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        result.AddRange(_commandList[0].ComplexValues.Where(item => item.Values[0] == "NoApproval" && item.Info2 != Mngr.Rejected).Select(item => item.Key1));
      }

      return result;
    }

    public int GetNoApprovalCount()
    {
      int count = 0;

      if (_commandList.Count > 0 && _commandList[0].ComplexValues != null && _commandList[0].ComplexValues.Count > 0)
      {
        count = _commandList[0].ComplexValues.Count(item => item.Values[0] == "NoApproval" && item.Info2 != Mngr.Rejected);
      }

      return count;
    }

    public List<ConfigItem> CommandList
    {
      get { return _commandList; }
      set { _commandList = value; }
    }


  }

  /// <summary>
  /// One node of the server configuration tree, mirroring the server object's keys, values and
  /// nested children.
  /// </summary>
  public class ConfigItem
  {
    private string _key1Field;
    private string _key2Field;
    private string _info1;
    private string _info2;
    private List<string> _valuesField;
    private List<ConfigItem> _complexValuesField;

    /// <summary>
    /// A null config leaves every field null, unlike the parameterless constructor's empty strings.
    /// Info1 and Info2 are never copied here, so they stay null until set through their setters.
    /// </summary>
    public ConfigItem(PatchDataObject config)
    {
      if (config == null)
      {
        return;
      }

      _key1Field = config.Key1;
      _key2Field = config.Key2;

      // Values and ComplexValues stay null rather than empty when the server sends none, so
      // callers must test for null.
      if (config.Values != null && config.Values.Length > 0)
      {
        _valuesField = new List<string>(config.Values);
      }

      if (config.ComplexValues != null && config.ComplexValues.Length > 0)
      {
        _complexValuesField = new List<ConfigItem>(config.ComplexValues.Length);
        // Each child converts recursively, keeping the server's order and nesting depth.
        foreach (PatchDataObject pdo in config.ComplexValues)
        {
          _complexValuesField.Add(new ConfigItem(pdo));
        }
      }
    }

    #region Properties
    public string Key1
    {
      get { return _key1Field; }
      set { _key1Field = value; }
    }

    public string Key2
    {
      get { return _key2Field; }
      set { _key2Field = value; }
    }

    public string Info1
    {
      get { return _info1; }
      set { _info1 = value; }
    }

    public string Info2
    {
      get { return _info2; }
      set { _info2 = value; }
    }

    public List<string> Values
    {
      get { return _valuesField; }
      set { _valuesField = value; }
    }

    public List<ConfigItem> ComplexValues
    {
      get { return _complexValuesField; }
      set { _complexValuesField = value; }
    }
    #endregion



    /// <summary>
    /// Builds one line per node, such as Key1[A] Key2[B] Values[x | y] Info1[] Info2[], then writes
    /// each child on its own line prefixed (1), (2) and so on, with grandchildren nested the same
    /// way. A null Values list is left out entirely, and an empty one prints Values[].
    /// </summary>
    public override string ToString()
    {
      var result = new StringBuilder();

      // A PatchApproval node starts on a fresh line.
      if (_key1Field == "PatchApproval")
      {
        result.AppendLine();
      }

      string msg = "Key1[" + _key1Field + "] Key2[" + _key2Field + "]";

      if (_valuesField != null)
      {
        if (_valuesField.Count > 0)
        {
          var i = 0;
          msg += " Values[";
          foreach (string item in _valuesField)
          {
            // i counts the items already written, so the separator goes between items and not
            // after the last one.
            i += 1;
            msg += item;
            if (i < _valuesField.Count)
            {
              msg += " | ";
            }
          }
          msg += "]";
        }
        else
        {
          msg += " Values[]";
        }
      }

      msg += " Info1[" + _info1 + "] Info2[" + _info2 + "]";

      if (_complexValuesField != null)
      {
        int counter = 1;
        foreach (ConfigItem item in _complexValuesField)
        {
          msg += "\n(" + counter + ") " + item;
          counter += 1;
        }
      }

      result.Append(msg);

      return result.ToString();
    }

    /// <summary>
    /// Keys and info start as empty strings, while Values and ComplexValues stay null.
    /// </summary>
    public ConfigItem()
    {
      _key1Field = String.Empty;
      _key2Field = String.Empty;
      _info1 = String.Empty;
      _info2 = String.Empty;
    }
  }
}
