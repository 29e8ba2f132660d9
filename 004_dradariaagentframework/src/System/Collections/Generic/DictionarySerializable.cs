using System;using System.Collections.Generic;
using System.Linq;using System.Text;
namespace System.Collections.Generic
{
    /// <summary>
    /// CLR store Dictionary object as a binary sequence, no metadata is
    /// recorded, by this definition class could be Marshalled between CLR,
    /// Serialize via XmlSerializer,  remote accross appdomain or process line
    /// by net.tcp protocol
    /// </summary>
    [Serializable]
    public class DictionarySerializable<TKey, TValue> : Dictionary<TKey, TValue>, System.Xml.Serialization.IXmlSerializable
    {
        #region IXmlSerializable Members

        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            //do nothing
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Must be read before Read() moves past the start tag. An empty wrapper such as <x/>
            // has no end tag, so returning early avoids ReadEndElement failing.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            // read the XML
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(List<SerializableKeyValuePair<TKey, TValue> >),
                                   new Type[] { typeof(SerializableKeyValuePair<TKey, TValue>) });
            List<SerializableKeyValuePair<TKey, TValue>> keyvals = s.Deserialize(reader) as List<SerializableKeyValuePair<TKey, TValue>>;
            if (keyvals == null)
                return;
            // Pairs are added to whatever the dictionary already holds, and a key repeated in the
            // XML makes Add throw.
            foreach (SerializableKeyValuePair<TKey, TValue> kv in keyvals)
                base.Add(kv.Key, kv.Value);
            // Consumes the wrapper's end tag so the caller's reader continues after this element.
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // encapsulate
            System.Xml.Serialization.XmlSerializer s = new
            System.Xml.Serialization.XmlSerializer(typeof(List<SerializableKeyValuePair<TKey, TValue>>),
                new Type[] { typeof(SerializableKeyValuePair<TKey, TValue>) });
            // XmlSerializer cannot handle a type implementing IDictionary, so the entries are
            // copied into a list of plain pair objects.
            List<SerializableKeyValuePair<TKey, TValue>> keyvals = new List<SerializableKeyValuePair<TKey, TValue>>();
            foreach (TKey k in this.Keys)
                keyvals.Add(new SerializableKeyValuePair<TKey, TValue>(k, this[k]));
            // Writes one list element inside the wrapper that the outer serializer opened. ReadXml
            // expects exactly this shape back.
            s.Serialize(writer, keyvals);
        }
        #endregion
    }
    //seriliaze key and value so that xmlserializable could do 
        //Reading and Writing
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        /// <summary>
        /// Public fields and a parameterless constructor are what XmlSerializer needs to round-trip
        /// the pair.
        /// </summary>
        public TKey Key;
        public TValue Value;
        public SerializableKeyValuePair() { }
        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }
}
