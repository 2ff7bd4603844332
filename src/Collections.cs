/*
 * Supplies base types for change notification and for case-insensitive string collections,
 * including a dictionary with its own XML format.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Music
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event every time it is called; checking whether the value really changed is
        /// left to the caller.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A string set that ignores case; XmlSerializer persists it as a list of strings.
    /// </summary>
    public class OrdinalIgnoreCaseStringSet : HashSet<string>
    {
        /// <summary>
        /// "Rock" and "rock" count as one entry.
        /// </summary>
        public OrdinalIgnoreCaseStringSet() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public OrdinalIgnoreCaseStringSet(IEnumerable<string> items) : base(items, StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    /// <summary>
    /// A dictionary whose keys ignore case; XML persists it as Item elements.
    /// </summary>
    public class OrdinalIgnoreCaseDictionary<TValue> : Dictionary<string, TValue>, IXmlSerializable
    {
        /// <summary>
        /// One serializer per value type, shared by all instances; it writes each value under a
        /// Value element.
        /// </summary>
        private static readonly XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue), new XmlRootAttribute("Value"));

        public OrdinalIgnoreCaseDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            // Must be read before ReadStartElement: an empty element has no end tag, so the final
            // ReadEndElement would fail on it.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty) return;
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // Read while the reader still sits on Item, since its attributes can no longer be
                // read after ReadStartElement.
                string key = reader.GetAttribute("Key");
                reader.ReadStartElement("Item");
                // The indexer, not Add, so a repeated key keeps its last value instead of
                // throwing.
                this[key] = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to no namespace keeps the serializer from adding xmlns
            // attributes to each Value element.
            namespaces.Add("", "");
            foreach (var pair in this)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Key", pair.Key);
                valueSerializer.Serialize(writer, pair.Value, namespaces);
                writer.WriteEndElement();
            }
        }
    }
}
