using dradaria.agent.framework.PatchManagement.Managers;
using Microsoft.Win32;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    /// <summary>
    /// Patch-management switches: whether it is on and WSUS-only, and the Windows Update policy
    /// DisableWindowsUpdateAccess, which also keeps WUA's searches from reaching Windows Update.
    /// </summary>
    public class InstallUtil
    {
        private const string WindowsUpdatePolicyKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
        private const string DisableWindowsUpdateAccess = "DisableWindowsUpdateAccess";

        private static readonly InstallUtil _instance = new InstallUtil();

        public static InstallUtil Instance { get { return _instance; } }

        /// <summary>
        /// Set while UseWUA_EnableWUAAccess has lifted the policy, so UseWUA_DisableWUAAccess puts
        /// back only what it lifted.
        /// </summary>
        private bool _accessLifted;

        private InstallUtil()
        {
        }

        /// <summary>
        /// The PatchManagementEnabled setting of PatchConfig.xml; off when it is not set.
        /// </summary>
        public static bool IsPatchManagementEnabled()
        {
            return ConfigUtil.GetPatchConfigValue<bool>("PatchManagementEnabled");
        }

        public bool OnlyUseWSUS()
        {
            return ApplianceConfig.Instance.PatchOnlyUseWSUS;
        }

        /// <summary>
        /// Lifts DisableWindowsUpdateAccess=1 (sets 0) for a WUA search; a policy not set stays so.
        /// </summary>
        public void UseWUA_EnableWUAAccess()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WindowsUpdatePolicyKey, true))
            {
                object value = key == null ? null : key.GetValue(DisableWindowsUpdateAccess);
                if (value is int && (int)value == 1)
                {
                    key.SetValue(DisableWindowsUpdateAccess, 0, RegistryValueKind.DWord);
                    _accessLifted = true;
                    InstallMngr.Instance.Logger.Debug("InstallUtil => DisableWindowsUpdateAccess lifted for WUA");
                }
            }
        }

        /// <summary>
        /// Sets DisableWindowsUpdateAccess back to 1 after UseWUA_EnableWUAAccess lifted it.
        /// </summary>
        public void UseWUA_DisableWUAAccess()
        {
            if (!_accessLifted)
            {
                return;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WindowsUpdatePolicyKey))
            {
                key.SetValue(DisableWindowsUpdateAccess, 1, RegistryValueKind.DWord);
            }
            _accessLifted = false;
            InstallMngr.Instance.Logger.Debug("InstallUtil => DisableWindowsUpdateAccess restored");
        }
    }
}
