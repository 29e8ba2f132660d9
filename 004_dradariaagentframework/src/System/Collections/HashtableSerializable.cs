/*
 * Lets a Hashtable pass through XmlSerializer: WriteXml copies each entry into a list of
 * SerializableKeyValuePair<object, object> and serializes that list, and ReadXml deserializes such
 * a list and adds every pair back to this table.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace System.Collections
{
	[Serializable]
	public class HashtableSerializable : Hashtable, IXmlSerializable
	{
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Read consumes the wrapper's start tag; an empty wrapper like <Table/> has no content
			// or end tag, so reading stops there.
			bool wasEmpty = reader.IsEmptyElement;
			reader.Read();
			if (wasEmpty)
				return;

			XmlSerializer serializer = new XmlSerializer(typeof(List<SerializableKeyValuePair<object, object>>), new[] { typeof(SerializableKeyValuePair<object, object>) });
			var loadedList = serializer.Deserialize(reader) as List<SerializableKeyValuePair<object, object>>;
			if (loadedList == null)
				return;

			// Hashtable.Add throws on a key already present, so reading into a table that already
			// holds one of the keys fails.
			foreach (var kvp in loadedList)
				Add(kvp.Key, kvp.Value);

			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			var serializer = new XmlSerializer(typeof(List<SerializableKeyValuePair<object, object>>), new[] { typeof(SerializableKeyValuePair<object, object>) });

			var allItems = new List<SerializableKeyValuePair<object, object>>();
			foreach (var key in Keys)
				allItems.Add(new SerializableKeyValuePair<object, object>(key, this[key]));

			serializer.Serialize(writer, allItems);
		}
	}
}
