/*
 * Provides shared agent framework pieces: a plain record of a file's name, type, length and
 * digest, a base class for task modules that take a DTORequest in Execute and return a
 * DTOResponse, and a helper that reads one string from the local machine registry under a key
 * named after the running product.
 */
using System;
using System.Collections;
using System.Management;
using System.Windows.Forms;
using System.Security.Cryptography;
using log4net;

using dradaria.agent.framework.rpc;
using dradaria.agent.framework.exception;

namespace dradaria.agent.framework {
    public class ExeFile {
        private string mName;
        private string mType;
        private int mLength;
        private string mDigest;
        public string Name {
            get { return mName; }
            set { mName = value; }
        }
        public string FileType {
            get { return mType; }
            set { mType = value; }
        }
        public int Length {
            get { return mLength; }
            set { mLength = value; }
        }
        public string Digest {
            get  { return mDigest; }
            set  { mDigest = value; }
        }
        /// <summary>
        /// Stores the values as given, with no checks; Length is an int, so sizes above
        /// int.MaxValue cannot be held.
        /// </summary>
        public ExeFile(string pName, string pType, int pLength, string pDigest) {
            mName   = pName;
            mType   = pType;
            mLength = pLength;
            mDigest = pDigest;
        }
    }

    public class NBaseModule  {
        private static string VAR_VERSION = "";
        public  static string Version {
            get {
                return VAR_VERSION;
            }
        }

        protected AgentLog Logger;

        /// <summary>
        /// Protected so a derived module can replace this default name; ModuleName only reads it.
        /// </summary>
        protected string moduleName = "Framework.dll";
        public  string ModuleName { 
            get { return moduleName; }
        }

        /// <summary>
        /// GetType() yields the runtime type, so each derived module logs under its own type name.
        /// </summary>
        public NBaseModule() {
            Type moduleType = GetType();
            Logger = new AgentLog(LogManager.GetLogger(moduleType), null, null);
        }
        /// <summary>
        /// Any runnable module must override this; the base version always throws.
        /// </summary>
        public virtual DTOResponse Execute(DTORequest taskParameter) {
            throw new Exception("Derived Classes must override");
        }
        /// <summary>
        /// The base returns null, so callers must handle null unless a module overrides this.
        /// </summary>
        public virtual ArrayList DumpTaskParameter(DTORequest taskParameter)
        {
            return null;
        }
        public virtual void CleanUp(DTORequest taskParameter)
        {

        }
    }
}

namespace dradaria.agent.framework {
    public class RegistryMgr
    {
        private static AgentLog Logger = new AgentLog(LogManager.GetLogger(typeof(RegistryMgr)), null, null);
        /// <summary>
        /// Returns null for a null keyName, a missing subkey or value, or any exception, including
        /// a non-string value failing the cast; errors are logged, never rethrown.
        /// </summary>
        public static String Read(String keyName)
        {
            String result = null;

            try
            {
                if (keyName != null)
                {
                    Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                    // Both the product name and the value name are uppercased, so a product named
                    // Agent reads from SOFTWARE\AGENT.
                    String registryPath = "SOFTWARE\\" + Application.ProductName.ToUpper();
                    Microsoft.Win32.RegistryKey key = hklm.OpenSubKey(registryPath);

                    if (key != null)
                    {
                        result = (String) key.GetValue(keyName.ToUpper());
                    }
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(e);
                }
            }

            return result;
        }
    }
}
