using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// One XmlSerializer per type and root name. A serializer made with an XmlRootAttribute is
    /// generated anew each time and its assembly is never unloaded, so each is made once.
    /// </summary>
    public static class XmlSerializerStore
    {
        private static readonly Dictionary<string, XmlSerializer> Serializers = new Dictionary<string, XmlSerializer>();

        public static XmlSerializer Get(Type type, XmlRootAttribute root)
        {
            var key = type.FullName + "|" + root.ElementName;
            lock (Serializers)
            {
                XmlSerializer serializer;
                if (!Serializers.TryGetValue(key, out serializer))
                {
                    serializer = new XmlSerializer(type, root);
                    Serializers.Add(key, serializer);
                }
                return serializer;
            }
        }
    }
}
