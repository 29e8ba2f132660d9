/*
 * Records one monitored SOAP call as a serializable object and persists it with BinaryFormatter to
 * its own file under the settings' save folder. The record holds the parameter metadata, the in
 * and out values, the return value and the method name. Creation assigns a new Guid, derives the
 * file path from it and builds display strings for the in-values; Save then writes the object
 * through GetObjectData. In-values can be dropped from memory with UnloadInParamsValues and are
 * read back from that file on the next GetInParamsValues, which is why Save declines to write
 * while they are unloaded. FromFile restores a record, and the deserialization constructor
 * rebuilds its display strings.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;

namespace dradaria.agent.framework
{

    /// <summary>
    /// Values are stored by key name rather than by field, so adding a field needs matching edits
    /// in both GetObjectData and the protected constructor.
    /// </summary>
    [Serializable]
    public class AgentSoapMessage : ISerializable
    {
        ParameterInfo[] _InParamsInfo;
        ParameterInfo[] _OutParamsInfo;
        object[] _InParamsValues;
        object[] _OutParamsValues;
        object _ReturnValue;
        bool _IsVoid;
        string[] _InParamsShowValues;
        Guid _MsgId;
        string _MethodName;
        string _FullFileName;
        DateTime _TimeCreated;
        /// <summary>
        /// True when in-values were supplied at creation and still true after unloading; this lets
        /// GetInParamsValues and Save tell unloaded values apart from values that never existed.
        /// </summary>
        bool _ContainsInParamsValues = false;

        

        //////////////////////////////////////////////////////////////////////
        static AgentSoapMessage()
        {
            
        }
        //////////////////////////////////////////////////////////////////////
        public AgentSoapMessage(ParameterInfo[] InParamsInfo,
                ParameterInfo[] OutParamsInfo,
                object[] InParamsValues,
                object[] OutParamsValues,
                bool IsVoid,
                object retValue,
                string methodName)
        {
            _InParamsInfo = InParamsInfo;
            _OutParamsInfo = OutParamsInfo;
            _InParamsValues = InParamsValues;
            _ContainsInParamsValues = !(InParamsValues == null);
            _OutParamsValues = OutParamsValues;
            _ReturnValue = retValue;
            _IsVoid = IsVoid;
            _MethodName = methodName;

            // A fresh Guid keeps file names unique even for repeated calls to one method: a method
            // named GetStatus gives GetStatus_ followed by the Guid and .data inside SaveFolder.
            _MsgId = System.Guid.NewGuid();
            _FullFileName = Path.Combine(MessagesManager.Instance.Settings.SaveFolder, methodName + "_" + _MsgId.ToString() + ".data");
            _TimeCreated = DateTime.Now;
            // Runs last because it reads _InParamsInfo and the in-values assigned above;
            // _InParamsInfo must not be null here.
            _InParamsShowValues = BuildParamsShowValues();
        }
        
        ///////////////////////////////////////////////////////////////////////
        public DateTime TimeCreated
        {
            get { return _TimeCreated; }
        }
        ///////////////////////////////////////////////////////////////////////
        public string FullFileName
        {
            get { return _FullFileName; }
        }

        ///////////////////////////////////////////////////////////////////////
        public string MethodName
        {
            get { return _MethodName; }
        }
        ///////////////////////////////////////////////////////////////////////
        public ParameterInfo[] InParamsInfo
        {
            get { return _InParamsInfo; }
        }
        ///////////////////////////////////////////////////////////////////////
        public ParameterInfo[] OutParamsInfo
        {
            get { return _OutParamsInfo; }
        }
        ///////////////////////////////////////////////////////////////////////
        public object[] GetOutParamsValues()
        {
            return _OutParamsValues;
        }
        ///////////////////////////////////////////////////////////////////////
        public string[] InParamsShowValues
        {
            get { return _InParamsShowValues; }
        }
        ///////////////////////////////////////////////////////////////////////
        public bool IsVoid
        {
            get { return _IsVoid; }
        }

        public object ReturnValue
        {
            get { return _ReturnValue; }
        }
        ///////////////////////////////////////////////////////////////////////
        public object[] GetInParamsValues()
        {
            // Reloads only when values existed and were unloaded: the whole record is deserialized
            // from FullFileName and only its in-values are kept. If the file cannot be read,
            // FromFile gives null and null is returned.
            if (_ContainsInParamsValues && _InParamsValues == null)
            {
                AgentSoapMessage msg = FromFile(_FullFileName);
                if (msg != null)
                    _InParamsValues = msg._InParamsValues;
            }
            return _InParamsValues;
        }
        ///////////////////////////////////////////////////////////////////////
        public void UnloadInParamsValues()
        {
            // The values come back only from the saved file, so Save must run first; unloading
            // before any Save leaves GetInParamsValues waiting in the file-open retries and then
            // returning null.
            _InParamsValues = null;
        }
        ///////////////////////////////////////////////////////////////////////
        public void Save()
        {
            // Writing now would store null in-values with the flag still set, so the file would no
            // longer hold what a later reload needs; the existing file is left as it was.
            if (_ContainsInParamsValues && _InParamsValues == null)
            {
                return;
            }
            SerializeToFile(_FullFileName, this);
        }
        //////////////////////////////////////////////////////////////////////
        private string[] BuildParamsShowValues()
        {
            // One entry per declared in-parameter, left null when there are no values. For example
            // 5 gives "5", an int array {3, 4} gives "3", an empty string array gives "Empty
            // System.String[]", a DateTime gives "System.DateTime" because it is not primitive,
            // and null gives "NULL".
            string[] paramsValues = new string[_InParamsInfo.Length];
            if (_InParamsInfo.Length > 0)
            {
                object[] inParamsValues = GetInParamsValues();
                if (inParamsValues != null)
                {
                    for (int i = 0; i < inParamsValues.Length; i++)
                    {
                        object currentObject = inParamsValues[i];
                        if (currentObject != null)
                        {
                            Type currentObjectType = currentObject.GetType();
                            if (currentObjectType.IsPrimitive || currentObjectType == typeof(string))
                            {
                                paramsValues[i] = currentObject.ToString();
                            }
                            else
                            {
                                if (currentObjectType.IsArray)
                                {
                                    Array currentArray = (Array)currentObject;
                                    if (currentArray.Length > 0)
                                    {
                                        object firstElem = currentArray.GetValue(0);
                                        Type firstElemType = firstElem == null ? null : firstElem.GetType();
                                        if (firstElemType != null && (firstElemType.IsPrimitive || firstElemType == typeof(string)))
                                        {
                                            paramsValues[i] = firstElem.ToString();
                                        }
                                        else
                                        {
                                            paramsValues[i] = currentObjectType.ToString();
                                        }
                                    }
                                    else
                                    {
                                        paramsValues[i] = "Empty " + currentObjectType.ToString();
                                    }
                                }
                                else
                                {
                                    paramsValues[i] = currentObjectType.ToString();
                                }
                            }
                        }
                        else
                        {
                            paramsValues[i] = "NULL";
                        }

                    }
                }
            }

            return paramsValues;
        }
        //////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////
        protected AgentSoapMessage(SerializationInfo info, StreamingContext context) //deserialization ctor
        {
            // Reads values by the keys GetObjectData writes, with the flag under
            // HasInParamsValues; the in-values must be set before the display strings are rebuilt
            // on the last line.
            _InParamsInfo = (ParameterInfo[])info.GetValue("InParamsInfo", typeof(ParameterInfo[]));
            _OutParamsInfo = (ParameterInfo[])info.GetValue("OutParamsInfo", typeof(ParameterInfo[]));
            _InParamsValues = (object[])info.GetValue("InParamsValues", typeof(object[]));
            _OutParamsValues = (object[])info.GetValue("OutParamsValues", typeof(object[]));
            _IsVoid = info.GetBoolean("IsVoid");
            _ReturnValue = info.GetValue("ReturnValue", typeof(object));
            _ContainsInParamsValues = info.GetBoolean("HasInParamsValues");
            _MsgId = (Guid)info.GetValue("MsgId", typeof(Guid));
            _MethodName = info.GetString("MethodName");
            _FullFileName = info.GetString("FullFileName");
            _TimeCreated = info.GetDateTime("TimeCreated");
            _InParamsShowValues = BuildParamsShowValues();
        }
        //////////////////////////////////////////////////////////////////////
        [SecurityPermissionAttribute(SecurityAction.Assert, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Every field except the display strings is written; FullFileName is stored as it is,
            // so a restored record points to the same file even if SaveFolder later differs.
            info.AddValue("InParamsInfo", _InParamsInfo);
            info.AddValue("OutParamsInfo", _OutParamsInfo);
            info.AddValue("InParamsValues", _InParamsValues);
            info.AddValue("OutParamsValues", _OutParamsValues);
            info.AddValue("IsVoid", _IsVoid);
            info.AddValue("ReturnValue", _ReturnValue);
            info.AddValue("HasInParamsValues", _ContainsInParamsValues);
            info.AddValue("MsgId", _MsgId);
            info.AddValue("MethodName", _MethodName);
            info.AddValue("FullFileName", _FullFileName);
            info.AddValue("TimeCreated", _TimeCreated);

        }
        //////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////
        public static void SerializeToFile(string fileName, object toSerialize)
        {
            // FileMode.Create replaces any existing file of that name. The simple assembly format
            // records assembly names without version, so a file can be read by a build of another
            // version.
            FileStream fout = File.Open(fileName, FileMode.Create);
            BinaryFormatter bf = new BinaryFormatter();
            bf.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            bf.Serialize(fout, toSerialize);
            fout.Close();
        }
        //////////////////////////////////////////////////////////////////////
        public static AgentSoapMessage FromFile(string fileName)
        {
            // GetFileStream tries to open the file up to 50 times, sleeping 200 ms before each try
            // (about ten seconds at most), and gives null if the file never opens, for example
            // when it does not exist.
            Stream fout = SoapUtil.GetFileStream(fileName, FileMode.Open);
            if (fout == null) return null;
            BinaryFormatter bf = new BinaryFormatter();
            bf.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            AgentSoapMessage msg = null;
            ResolveEventHandler resolve = new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            // The resolve handler is attached only for this deserialization and removed
            // afterwards; while attached, it answers every assembly the runtime cannot find with
            // an executable loaded from a fixed install path.
            AppDomain.CurrentDomain.AssemblyResolve += resolve;
            try
            {
                // Any failure in deserializing or in the cast is caught and leaves msg null, so
                // callers see null both for a missing file and for an unreadable one.
                msg = (AgentSoapMessage)bf.Deserialize(fout);
            }
            catch
            {
            }
            fout.Close();
            AppDomain.CurrentDomain.AssemblyResolve -= resolve;

            return msg;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly asm = Assembly.LoadFrom("C:\\Program Files\\Branovik Technologies\\Windows Agent\\bin\\agent.exe");
            return asm;
        }
    }
}
