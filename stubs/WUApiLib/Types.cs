// Stand-in for the Windows Update Agent COM API: the interfaces, collections and enums as the interop shapes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace WUApiLib
{
    public enum ServerSelection { ssManagedServer = 1, ssWindowsUpdate = 2, ssOthers = 3 }

    public enum OperationResultCode { orcNotStarted, orcInProgress, orcSucceeded, orcSucceededWithErrors, orcFailed, orcAborted }

    public enum InstallationRebootBehavior { irbNeverReboots, irbAlwaysRequiresReboot, irbCanRequestReboot }

    public enum InstallationImpact { iiNormal, iiMinor, iiRequiresExclusiveHandling }

    public enum UpdateType { utSoftware = 1, utDriver = 2 }

    public class UpdateCollection : List<IUpdate> { }

    public class StringCollection : List<string> { }

    public interface ICategoryCollection : IEnumerable
    {
        int Count { get; }
        ICategory this[int index] { get; }
    }

    public interface IUpdateDownloadContentCollection : IEnumerable
    {
        int Count { get; }
        IUpdateDownloadContent this[int index] { get; }
    }

    public interface IUpdateHistoryEntryCollection : IEnumerable { }

    public interface IUpdateServiceCollection : IEnumerable { }

    public interface IUpdateIdentity
    {
        string UpdateID { get; }
        int RevisionNumber { get; }
    }

    public interface IUpdate
    {
        IUpdateIdentity Identity { get; }
        string Title { get; }
        string Description { get; }
        string MsrcSeverity { get; }
        DateTime LastDeploymentChangeTime { get; }
        object Deadline { get; }
        UpdateType Type { get; }
        bool IsInstalled { get; }
        bool IsDownloaded { get; }
        bool IsMandatory { get; }
        bool IsUninstallable { get; }
        bool AutoSelectOnWebSites { get; }
        decimal MaxDownloadSize { get; }
        StringCollection KBArticleIDs { get; }
        StringCollection SupersededUpdateIDs { get; }
        StringCollection MoreInfoUrls { get; }
        StringCollection Languages { get; }
        string EulaText { get; }
        bool EulaAccepted { get; }
        void AcceptEula();
        ICategoryCollection Categories { get; }
        UpdateCollection BundledUpdates { get; }
        IUpdateDownloadContentCollection DownloadContents { get; }
        IInstallationBehavior InstallationBehavior { get; }
    }

    public interface IUpdate2 : IUpdate
    {
        void CopyToCache(StringCollection pFiles);
    }

    public interface ICategory
    {
        string CategoryID { get; }
        string Name { get; }
        string Type { get; }
        ICategory Parent { get; }
    }

    public interface IUpdateDownloadContent
    {
        string DownloadUrl { get; }
    }

    public interface IInstallationBehavior
    {
        InstallationRebootBehavior RebootBehavior { get; }
        bool CanRequestUserInput { get; }
        InstallationImpact Impact { get; }
    }

    public interface IUpdateSearcher
    {
        bool Online { get; set; }
        bool IncludePotentiallySupersededUpdates { get; set; }
        string ServiceID { get; set; }
        ServerSelection ServerSelection { get; set; }
        ISearchResult Search(string criteria);
        ISearchJob BeginSearch(string criteria, object onCompleted, object state);
        ISearchResult EndSearch(ISearchJob searchJob);
        int GetTotalHistoryCount();
        IUpdateHistoryEntryCollection QueryHistory(int startIndex, int count);
    }

    public interface ISearchResult
    {
        OperationResultCode ResultCode { get; }
        UpdateCollection Updates { get; }
    }

    public interface ISearchJob
    {
        void RequestAbort();
    }

    public interface ISearchCompletedCallbackArgs { }

    public interface ISearchCompletedCallback
    {
        void Invoke(ISearchJob searchJob, ISearchCompletedCallbackArgs callbackArgs);
    }

    public interface IUpdateHistoryEntry
    {
        IUpdateIdentity UpdateIdentity { get; }
        OperationResultCode ResultCode { get; }
        DateTime Date { get; }
    }

    public interface IUpdateInstaller
    {
        bool AllowSourcePrompts { get; set; }
        UpdateCollection Updates { get; set; }
        bool RebootRequiredBeforeInstallation { get; }
        IInstallationResult Install();
    }

    public interface IUpdateInstaller2 : IUpdateInstaller
    {
        bool ForceQuiet { get; set; }
    }

    public interface IInstallationResult
    {
        bool RebootRequired { get; }
        IUpdateInstallationResult GetUpdateResult(int updateIndex);
    }

    public interface IUpdateInstallationResult
    {
        int HResult { get; }
        OperationResultCode ResultCode { get; }
        bool RebootRequired { get; }
    }

    public interface IUpdateServiceManager
    {
        IUpdateServiceCollection Services { get; }
    }

    public interface IUpdateService
    {
        string ServiceID { get; }
        string ServiceUrl { get; }
    }
}
