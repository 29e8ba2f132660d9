using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;

namespace dradaria.agent.framework
{
    public class SoapUtil
    {
        /////////////////////////////////////////////////////////////////////////
        public static FileStream GetFileStream(string fileName, FileMode mode)
        {
            FileStream fout = null;
            // There are up to 50 tries, each preceded by a 200 ms sleep, so even a free file waits
            // 200 ms. The worst case is about 10 s. Open errors are swallowed between tries.
            for (int i = 0; i < 50; i++)
            {
                Thread.Sleep(200);
                try
                {
                    fout = File.Open(fileName, mode);
                }
                catch { }
                if (fout != null) break;
            }
            return fout;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Type names containing "branovik" are bound to the executing assembly. Others keep their
        /// recorded assembly. An unresolved name yields null.
        /// </summary>
        class SBinder : SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                System.Type typeToDeserialize = null;
                if (typeName.Contains("branovik"))
                {
                    assemblyName = Assembly.GetExecutingAssembly().FullName;
                }

                // To use a type from a different assembly
                // that has changed name:
                typeToDeserialize = System.Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));

                return typeToDeserialize;
            }
        }
    }
}
