/*
 * Keeps one bearer token per proxy type in an XML file under the machine-wide application data
 * folder. Each token and the appliance id it was saved for are encrypted with DPAPI at machine
 * scope. Each proxy type maps to its own child element of the root: the element text holds the
 * encrypted token and its Id attribute the encrypted appliance id. A read returns the token only
 * when the decrypted Id equals the appliance id that StatusMachine currently reports, so a file
 * written for another appliance reads as empty. Reads and writes take one static lock, so every
 * instance in the process serializes its file access.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using dradaria.agent.framework.rpc;

namespace dradaria.agent.framework.util
{
    public class JwtClientConfig
    {
        #region Member

        /// <summary>
        /// Shared by all instances; only the read and write failure paths log through it.
        /// </summary>
        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(JwtClientConfig)));
        /// <summary>
        /// Static rather than per instance, so the separate JwtClientConfig objects a process may
        /// create still cannot interleave a load and save of the same file.
        /// </summary>
        private static readonly object _fileLock = new object(); // 单例锁

        #endregion

        #region read / write

        /// <summary>
        /// 从 ProgramData 中读取并校验已保存的 token
        /// </summary>
        public string ReadTokenFromProgramData(ServerProxyType proxyType)
        {
            lock (_fileLock)
            {
                // Any failure here is logged and turned into null, whether from XML parsing,
                // base64 decoding or DPAPI, so callers cannot tell a broken file from a missing
                // one.
                try
                {
                    string filePath = Path.Combine(GetProgramDataConfigPath(), "ClientConfig.xml");

                    if (!File.Exists(filePath))
                        return null;

                    var doc = XDocument.Load(filePath);
                    var root = doc.Root;
                    if (root == null)
                        return null;

                    string elementName;
                    // This mapping must stay identical to the one in WriteTokenToProgramData, or a
                    // token would be saved under one element and looked up under another.
                    switch (proxyType)
                    {
                        case ServerProxyType.AssestDisco:
                            elementName = "AssetClientKey";
                            break;
                        case ServerProxyType.InterfaceDisco:
                            elementName = "InterClientKey";
                            break;
                        case ServerProxyType.ScanTask:
                            elementName = "ClientKey";
                            break;
                        default:
                            return null;
                    }

                    var element = root.Element(elementName);
                    if (element == null)
                        return null;

                    // ✅ 校验 Id 是否属于当前 ApplianceId
                    var idAttr = element.Attribute("Id");
                    string storedEncryptedId = idAttr?.Value;
                    string encryptedToken = element.Value;

                    // An element without an Id, or with an empty Id, is rejected even if it holds
                    // a token.
                    if (!string.IsNullOrEmpty(storedEncryptedId))
                    {
                        string decryptedId = Decrypt(storedEncryptedId);
                        // Example: an Id that decrypts to "12" returns the token only while
                        // GetApplianceId gives 12; if it gives 13, or the text is not an integer,
                        // the result is null.
                        if (int.TryParse(decryptedId, out int savedApplianceId) &&
                            savedApplianceId == StatusMachine.Instance.GetApplianceId(proxyType))
                        {
                            // ✅ 校验通过，返回解密后的 token
                            return string.IsNullOrEmpty(encryptedToken) ? null : Decrypt(encryptedToken);
                        }
                        else
                        {
                            // A mismatch only hides the stale token; the element is overwritten on
                            // the next write for this type.
                            return null;
                        }
                    }
                    else
                    {
                        // 没有Id属性，视为文件无效
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to read token from ProgramData ClientConfig.xml", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// 将 token 写入 ProgramData 对应节点中（加密存储）
        /// </summary>
        public void WriteTokenToProgramData(ServerProxyType proxyType, string token, Boolean overwrite = false)
        {
            // Same static lock as the reader, so a read never sees a half-written document from
            // this process.
            lock (_fileLock)
            {
                try
                {
                    String path = GetProgramDataConfigPath();
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    string filePath = Path.Combine(path, "ClientConfig.xml");

                    XDocument doc;
                    // With overwrite set, a new empty document replaces the file, which drops the
                    // elements of every other proxy type. Example: writing ScanTask with overwrite
                    // removes any saved AssetClientKey and InterClientKey.
                    if (File.Exists(filePath) && !overwrite)
                    {
                        doc = XDocument.Load(filePath);
                    }
                    else
                    {
                        doc = new XDocument(new XElement("ClientConfig"));
                    }
                    var root = doc.Root;
                    // Makes sure a root element exists before child elements are added to it.
                    if (root == null)
                    {
                        root = new XElement("ClientConfig");
                        doc.Add(root);
                    }

                    string elementName;
                    switch (proxyType)
                    {
                        case ServerProxyType.AssestDisco:
                            elementName = "AssetClientKey";
                            break;
                        case ServerProxyType.InterfaceDisco:
                            elementName = "InterClientKey";
                            break;
                        case ServerProxyType.ScanTask:
                            elementName = "ClientKey";
                            break;
                        default:
                            // Unknown proxy types leave the file untouched, because the method
                            // returns before the save.
                            return;
                    }

                    var element = root.Element(elementName);
                    if (element == null)
                    {
                        element = new XElement(elementName);
                        root.Add(element);
                    }

                    // ✅ 新增加密保存当前 ApplianceId
                    string applianceId = StatusMachine.Instance.GetApplianceId(proxyType).ToString();
                    // The appliance id is stored next to the token so that
                    // ReadTokenFromProgramData can reject the token once the appliance id changes.
                    element.SetAttributeValue("Id", Encrypt(applianceId));

                    // 保存加密后的 token
                    element.Value = Encrypt(token);

                    // The whole document is rewritten, including the other proxy types' elements
                    // that were loaded above.
                    doc.Save(filePath);
                }
                catch (Exception ex)
                {
                    // Write failures are only logged. The caller still returns normally, and the
                    // in-memory token is unaffected.
                    Logger.Error("Failed to write token to ProgramData ClientConfig.xml", ex);
                }
            }
        }

        /// <summary>
        /// 如果内存中的 Token 变化，则同步到 ProgramData
        /// </summary>
        public void UpdateIfRequired(ServerProxyType proxyType, string token)
        {
            // The stored token is read and decrypted first. A write, which keeps the other
            // elements, happens only when nothing valid is stored or the ordinal comparison
            // differs. The read and the write take the lock separately.
            string savedToken = ReadTokenFromProgramData(proxyType);
            if (string.IsNullOrEmpty(savedToken) || !string.Equals(token, savedToken, StringComparison.Ordinal))
            {
                WriteTokenToProgramData(proxyType, token, false);
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// 获取 ProgramData 下的配置目录
        /// </summary>
        private string GetProgramDataConfigPath()
        {
            // The subfolder depends on whether agent.exe sits in the bin folder, so a Windows
            // Agent and a Windows Software Probe keep separate files.
            bool isAgent = File.Exists(Path.Combine(Utility.GetBinFolder(), "agent.exe"));

            // Resolves to CommonApplicationData, then a vendor folder, then the product folder
            // chosen above, then "config".
            string configPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Branovik Technologies",
                isAgent ? "Windows Agent" : "Windows Software Probe",
                "config"
            );

            return configPath;
        }

        /// <summary>
        /// 生成基于固定 GUID 的 Key
        /// </summary>
        private string IntArrayToString()
        {
            // Builds the DPAPI entropy string. Each int is written as its four BitConverter bytes
            // at offset i*4 to fill the 16-byte GUID constructor input, and the GUID is returned
            // uppercased in braces. Encrypt and Decrypt must derive the same string, or Unprotect
            // fails.
            int[] key = new int[] { 0, 0, 0, 0 };

            // 将 int[] 转换为 16 字节数组
            byte[] bytes = new byte[16];
            for (int i = 0; i < key.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(key[i]), 0, bytes, i * 4, 4);
            }

            // 创建 GUID
            Guid guid = new Guid(bytes);

            // 返回带花括号的大写 GUID 字符串
            return "{" + guid.ToString().ToUpper() + "}";
        }

        /// <summary>
        /// 使用 DPAPI 加密（LocalMachine 作用域）
        /// </summary>
        private string Encrypt(string data)
        {
            // Empty input is stored as an empty string without encryption; Decrypt mirrors this.
            if (string.IsNullOrEmpty(data))
                return string.Empty;

            byte[] dataBytes = Encoding.Default.GetBytes(data);
            byte[] entropyBytes = Encoding.Default.GetBytes(IntArrayToString());

            // LocalMachine scope lets any account on this machine decrypt the data, but data
            // copied to another machine fails in Unprotect, which surfaces as a logged read
            // failure.
            byte[] encrypted = ProtectedData.Protect(dataBytes, entropyBytes, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// 使用 DPAPI 解密（LocalMachine 作用域）
        /// </summary>
        private string Decrypt(string data)
        {
            if (string.IsNullOrEmpty(data))
                return string.Empty;

            // Malformed base64 throws here; the exception reaches the catch in
            // ReadTokenFromProgramData.
            byte[] encryptedBytes = Convert.FromBase64String(data);
            byte[] entropyBytes = Encoding.Default.GetBytes(IntArrayToString());

            byte[] decrypted = ProtectedData.Unprotect(encryptedBytes, entropyBytes, DataProtectionScope.LocalMachine);
            // Must use the same encoding as Encrypt so the text round-trips.
            return Encoding.Default.GetString(decrypted);
        }

        #endregion
    }
}
