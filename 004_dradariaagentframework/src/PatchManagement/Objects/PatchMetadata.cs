/*
 * Builds, compares, stores and reloads the agent's record of one update. The IUpdate constructor
 * copies Windows Update Agent fields into string, bool and list properties. It turns categories
 * into classification values and parent-linked ProductMetadata chains, and can attach per-file
 * download entries from GetFileInfo. Equals compares a chosen subset of those properties
 * ordinally, and ConvertProductsTreeToList flattens the product chains. SerializeToFile and
 * DeserializeFromFile round-trip the whole object as XML through one shared serializer.
 */
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.WindowsUpdate;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using WUApiLib;

namespace dradaria.agent.framework.PatchManagement.Objects
{
  [Serializable]
  public class PatchMetadata : Metadata
  {
    /// <summary>
    /// Built once for the type and shared by both file methods below.
    /// </summary>
    private static readonly XmlSerializer Serializer = new XmlSerializer(typeof (PatchMetadata));

    /// <summary>
    /// Needed by XmlSerializer, which creates the object empty and then fills its properties from
    /// the XML; Products starts as an empty list.
    /// </summary>
    public PatchMetadata() { }

    /// <summary>
    /// The metadata of a Windows Update Agent update; its files (GetFileInfo) only when
    /// includeFileInfo is set, otherwise an empty file list. Lists are joined with commas, but Kbid
    /// is the first KB; CreationDate has the form ThirdPartyPatch writes.
    /// </summary>
    public PatchMetadata(IUpdate update, bool includeFileInfo) : base(update.Identity.UpdateID)
    {
      Revision = update.Identity.RevisionNumber.ToString(CultureInfo.InvariantCulture);
      Title = update.Title;
      // Null when the update lists no KB article; any further KB IDs are dropped.
      Kbid = update.KBArticleIDs.Cast<string>().FirstOrDefault();
      Description = update.Description;
      Severity = update.MsrcSeverity;
      // Invariant format with millisecond precision; the literal " +0000" suffix is appended
      // whatever the DateTime's Kind, so no time-zone conversion happens here.
      CreationDate = update.LastDeploymentChangeTime.ToString("yyyy-MM-dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo) + " +0000";
      Type = update.Type.ToString();
      IsInstalled = update.IsInstalled;
      SizeNeededInBytes = update.MaxDownloadSize.ToString(CultureInfo.InvariantCulture);
      InfoUrls = string.Join(",", update.MoreInfoUrls.Cast<string>());
      Eula = update.EulaText;
      DeadlineSupported = update.Deadline != null;
      UninstallSupported = update.IsUninstallable;
      Removable = update.IsUninstallable;
      // Any reboot value other than the two named cases, including the never-reboots value, yields
      // "Never Reboots".
      switch (update.InstallationBehavior.RebootBehavior)
      {
        case InstallationRebootBehavior.irbAlwaysRequiresReboot:
          RestartBehaviour = "Always Requires Reboot";
          break;
        case InstallationRebootBehavior.irbCanRequestReboot:
          RestartBehaviour = "Can Request Reboot";
          break;
        default:
          RestartBehaviour = "Never Reboots";
          break;
      }
      MayRequestUserInput = update.InstallationBehavior.CanRequestUserInput;
      ExclusiveInstall = update.InstallationBehavior.Impact == InstallationImpact.iiRequiresExclusiveHandling;
      LanguagesSupported = string.Join(",", update.Languages.Cast<string>());
      // Joins the update's SupersededUpdateIDs; an update with none gives an empty string, not
      // null.
      SupersedingUpdates = string.Join(",", update.SupersededUpdateIDs.Cast<string>());

      var categories = update.Categories.Cast<ICategory>().ToList();
      // Takes the first classification category; with none, Classification and ClassificationGuid
      // keep their default null.
      var classification = categories.FirstOrDefault(c => c.Type == "UpdateClassification");
      if (classification != null)
      {
        Classification = classification.Name;
        ClassificationGuid = classification.CategoryID;
      }
      var products = categories.Where(c => c.Type == "Product").ToList();
      // Product and ProductGuid are parallel comma lists in the same category order, so the nth
      // name belongs to the nth ID.
      Product = string.Join(",", products.Select(c => c.Name));
      ProductGuid = string.Join(",", products.Select(c => c.CategoryID));
      // Each product category is added with its whole parent chain copied, which
      // ConvertProductsTreeToList later flattens.
      products.ForEach(c => AddProduct(ToProductMetadata(c)));

      if (includeFileInfo)
      {
        IndexedFileInfo = GetFileInfo(update);
      }
    }

    /// <summary>
    /// The files to download, indexed from 1 in install order: one per bundled update (its first
    /// download), or for a driver one per download of the update itself, as the installer copies
    /// them into the update agent's cache.
    /// </summary>
    public static List<IndexedFileInfo> GetFileInfo(IUpdate update)
    {
      var files = new List<IndexedFileInfo>();
      // Drivers take their entries from their own download contents and skip the bundled-update
      // loop; these entries get no size.
      if (update.Type == UpdateType.utDriver)
      {
        foreach (IUpdateDownloadContent content in update.DownloadContents)
        {
          // The index is taken before the add, so the first entry is 1: three contents give
          // indexes 1, 2 and 3.
          files.Add(new IndexedFileInfo(files.Count + 1) { DownloadUrl = content.DownloadUrl });
        }
        return files;
      }
      // For other updates only bundled updates produce entries; an update with no bundled updates
      // returns an empty list even if it has download contents of its own.
      foreach (IUpdate bundledUpdate in update.BundledUpdates)
      {
        var contents = bundledUpdate.DownloadContents;
        // A bundled update with no download contents still gets an entry, with a null URL but its
        // size, so indexes stay in step with the bundled order; MaxDownloadSize is cast to long.
        files.Add(new IndexedFileInfo(files.Count + 1)
        {
          DownloadUrl = contents.Count > 0 ? contents[0].DownloadUrl : null,
          SizeNeededInBytes = (long)bundledUpdate.MaxDownloadSize
        });
      }
      return files;
    }

    private static ProductMetadata ToProductMetadata(ICategory category)
    {
      // Recurses up the Parent links, copying each level's ID and name; a null category ends the
      // chain and yields null, so a root product gets a null Parent.
      return category == null ? null : new ProductMetadata { Id = category.CategoryID, Name = category.Name, Parent = ToProductMetadata(category.Parent) };
    }

    /// <summary>
    /// An overload, not an override of object.Equals, so calls typed as object and default
    /// collection equality don't use it. CompareOrdinal treats two nulls as equal and null as
    /// different from any string, including empty. Revision, Type, IsInstalled, Eula,
    /// Classification, Product names, the Products list, DeadlineSupported, Architecture, the dates
    /// and the status fields are not compared.
    /// </summary>
    public bool Equals(PatchMetadata pm)
    {
      if (pm == null)
      {
        return false;
      }

      if (String.CompareOrdinal(Guid, pm.Guid) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(Alias, pm.Alias) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(Title, pm.Title) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(Kbid, pm.Kbid) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(Description, pm.Description) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(Severity, pm.Severity) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(CreationDate, pm.CreationDate) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(ClassificationGuid, pm.ClassificationGuid) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(InfoUrls, pm.InfoUrls) != 0)
      {
        return false;
      }

      if (UninstallSupported != pm.UninstallSupported)
      {
        return false;
      }

      if (String.CompareOrdinal(ProductGuid, pm.ProductGuid) != 0)
      {
        return false;
      }

      if (Removable != pm.Removable)
      {
        return false;
      }

      if (String.CompareOrdinal(RestartBehaviour, pm.RestartBehaviour) != 0)
      {
        return false;
      }

      if (MayRequestUserInput != pm.MayRequestUserInput)
      {
        return false;
      }

      if (ExclusiveInstall != pm.ExclusiveInstall)
      {
        return false;
      }

      if (String.CompareOrdinal(SupersedingUpdates, pm.SupersedingUpdates) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(LanguagesSupported, pm.LanguagesSupported) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(RegistryKeyName, pm.RegistryKeyName) != 0)
      {
        return false;
      }

      if (String.CompareOrdinal(InstalledVersion, pm.InstalledVersion) != 0)
      {
        return false;
      }

      return true;
    }

    #region Adding new metadata fields to identify updates

    private string _description;
    private string _severity;
    private string _creationDate;
    private string _classification;
    private string _classificationGuid;
    private string _infoUrls;
    private string _eula;
    /// <summary>
    /// Starts as Unknown, which HistoricalUpdateStatus reads as a signal to derive the status from
    /// IsInstalled.
    /// </summary>
    private UpdateStatus _updateStatus = UpdateStatus.Unknown;
    private string _product;
    private string _productGuid;
    private string _restartBehaviour;
    private string _alias;

    private string _supersedingUpdates;
    private string _languagesSupported;

    private bool _uninstallSupported;
    private bool _deadlineSupported;
    private bool _removable;
    private bool _mayRequestUserInput;
    private bool _exclusiveInstall;
    private DateTime? _installedDate;

    [XmlElement("Alias")]
    public string Alias
    {
      get { return _alias; }
      set { _alias = value; }
    }

    [XmlElement("Description")]
    public string Description
    {
      get { return _description; }
      set { _description = value; }
    }

    [XmlElement("Severity")]
    public string Severity
    {
      get { return _severity; }
      set { _severity = value; }
    }

    [XmlElement("CreationDate")]
    public string CreationDate
    {
      get { return _creationDate; }
      set { _creationDate = value; }
    }

    [XmlElement("Classification")]
    public string Classification
    {
      get { return _classification; }
      set { _classification = value; }
    }

    [XmlElement("ClassificationGuid")]
    public string ClassificationGuid
    {
      get { return _classificationGuid; }
      set { _classificationGuid = value; }
    }

    [XmlElement("InfoUrls")]
    public string InfoUrls
    {
      get { return _infoUrls; }
      set { _infoUrls = value; }
    }

    [XmlElement("UninstallSupported")]
    public bool UninstallSupported
    {
      get { return _uninstallSupported; }
      set { _uninstallSupported = value; }
    }

    [XmlElement("Eula")]
    public string Eula
    {
      get { return _eula; }
      set { _eula = value; }
    }

    [XmlElement("DeadlineSupported")]
    public bool DeadlineSupported
    {
      get { return _deadlineSupported; }
      set { _deadlineSupported = value; }
    }

    [XmlElement("Product")]
    public string Product
    {
      get { return _product; }
      set { _product = value; }
    }

    [XmlElement("ProductGuid")]
    public string ProductGuid
    {
      get { return _productGuid; }
      set { _productGuid = value; }
    }

    [XmlElement("Removable")]
    public bool Removable
    {
      get { return _removable; }
      set { _removable = value; }
    }

    [XmlElement("RestartBehaviour")]
    public string RestartBehaviour
    {
      get { return _restartBehaviour; }
      set { _restartBehaviour = value; }
    }

    [XmlElement("MayRequestUserInput")]
    public bool MayRequestUserInput
    {
      get { return _mayRequestUserInput; }
      set { _mayRequestUserInput = value; }
    }

    [XmlElement("ExclusiveInstall")]
    public bool ExclusiveInstall
    {
      get { return _exclusiveInstall; }
      set { _exclusiveInstall = value; }
    }


    [XmlElement("SupersedingUpdates")]
    public string SupersedingUpdates
    {
      get { return _supersedingUpdates; }
      set { _supersedingUpdates = value; }
    }

    [XmlElement("LanguagesSupported")]
    public string LanguagesSupported
    {
      get { return _languagesSupported; }
      set { _languagesSupported = value; }
    }

    /// <summary>
    /// Has no XmlElement attribute, but XmlSerializer still writes public read/write properties, so
    /// this and the other unattributed properties are saved too.
    /// </summary>
    public DateTime? InstalledDate
    {
      get { return _installedDate; }
      set { _installedDate = value; }
    }

    public bool IsSuperseded { get; set; }

    [XmlElement("Architecture")]
    public string Architecture { get; set; }

    #endregion

    #region Metadata used for storing update state and getting update status

    /// <summary>
    /// While no status has been set, it reports Installed or NotInstalled from the inherited
    /// IsInstalled; once set, the stored value wins even if IsInstalled changes. Serialization
    /// reads this getter, so a saved object holds the derived status and reloads with it fixed
    /// rather than Unknown.
    /// </summary>
    public UpdateStatus HistoricalUpdateStatus
    {
      get
      {
        if (_updateStatus == UpdateStatus.Unknown)
        {
          if (IsInstalled)
          {
            return UpdateStatus.Installed;
          }
          return UpdateStatus.NotInstalled;
        }
        return _updateStatus;
      }
      set { _updateStatus = value; }
    }

    #endregion

    #region Metadata set by GetHistory function used for getting update state and status

    public DateTime? HistoricalDate { get; set; }

    /// <summary>
    /// File.CreateText creates or overwrites the file, so an earlier save is replaced, not appended
    /// to.
    /// </summary>
    public static void SerializeToFile(string file, PatchMetadata data)
    {
      using (TextWriter textWriter = File.CreateText(file))
      {
        Serializer.Serialize(textWriter, data);
        textWriter.Flush();
        textWriter.Close();
      }
    }

    /// <summary>
    /// Throws if the file is missing, and XmlSerializer raises InvalidOperationException when the
    /// XML does not match this type.
    /// </summary>
    public static PatchMetadata DeserializeFromFile(string file)
    {
      PatchMetadata result;
      using (TextReader textReader = new StreamReader(file))
      {
        result = (PatchMetadata) Serializer.Deserialize(textReader);
        textReader.Close();
      }
      return result;
    }

    #endregion

    #region Metadata used for uninstalling updates by searching the Win32_Product of installed updates

    public string RegistryKeyName { get; set; }

    public string InstalledVersion { get; set; }

    #endregion

    #region Used for getting Installed patch status

    /// <summary>
    /// Exposed without a setter; callers change it through AddProduct, RemoveProduct or the
    /// returned reference, and XmlSerializer fills it by adding items on load.
    /// </summary>
    private List<ProductMetadata> _products = new List<ProductMetadata>();

    public List<ProductMetadata> Products
    {
      get { return _products; }
    }

    /// <summary>
    /// Each product is followed by its ancestors, nearest first, and shared ancestors repeat:
    /// products A and B both under P give A, P, B, P.
    /// </summary>
    public IEnumerable<ProductMetadata> ConvertProductsTreeToList()
    {
      var returnedList = new List<ProductMetadata>();

      foreach (var product in _products)
      {
        returnedList.AddRange(ConvertTreeToList(product));
      }

      return returnedList;
    }

    /// <summary>
    /// Recursion stops at a null product, so a null entry added through AddProduct contributes
    /// nothing.
    /// </summary>
    private IEnumerable<ProductMetadata> ConvertTreeToList(ProductMetadata product)
    {
      var returnedList = new List<ProductMetadata>();

      if (product != null)
      {
        returnedList.Add(product);
        returnedList.AddRange(ConvertTreeToList(product.Parent));
      }

      return returnedList;
    }

    public void AddProduct(ProductMetadata product)
    {
      _products.Add(product);
    }

    /// <summary>
    /// List lookup uses default equality, and ProductMetadata has no Equals(object) override, so
    /// only the same instance is removed, not an equal copy; an absent product is ignored.
    /// </summary>
    public void RemoveProduct(ProductMetadata product)
    {
      if (_products.Contains(product))
      {
        _products.Remove(product);
      }
    }

    #endregion

    /// <summary>
    /// _guid and _title come from the base class.
    /// </summary>
    public override string ToString()
    {
      return String.Format("{0} : {1}", _guid, _title);
    }
  }
}
