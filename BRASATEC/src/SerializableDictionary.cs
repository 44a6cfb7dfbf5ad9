/*
 * Lets XmlSerializer write and read a Dictionary by using one item element per entry. Each item
 * holds a key element and a value element, and each of those is written by its own serializer.
 * ReadXml adds entries to whatever the dictionary already holds.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BRASATEC
{
	/// <summary>
	/// A dictionary that XmlSerializer can write and read, as one item element per entry holding
	/// its key and value.
	/// </summary>
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
			// An empty element such as <dictionary/> has no end tag, so it must be noted before
			// ReadStartElement consumes it.
			bool bEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (bEmpty)
				return;
			// MoveToContent skips whitespace, so the loop test looks at the next item or at the
			// closing tag.
			reader.MoveToContent();
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				reader.ReadStartElement("item");
				reader.ReadStartElement("key");
				TKey key = (TKey)keySerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadStartElement("value");
				TValue value = (TValue)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadEndElement();
				// Indexer assignment rather than Add, so a key that repeats keeps its last value
				// instead of throwing.
				this[key] = value;
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
			// No outer element is written here, because XmlSerializer writes the dictionary
			// element itself. Each serializer writes the key and value inside their own element,
			// so a string key "a" becomes <key><string>a</string></key>.
			foreach (KeyValuePair<TKey, TValue> entry in this)
			{
				writer.WriteStartElement("item");
				writer.WriteStartElement("key");
				keySerializer.Serialize(writer, entry.Key);
				writer.WriteEndElement();
				writer.WriteStartElement("value");
				valueSerializer.Serialize(writer, entry.Value);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}
	}
}
