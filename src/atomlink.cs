/*
 * XML serialization shape for a link element whose href, rel and type are read from attributes
 * rather than child elements.
 */
using System.Xml.Serialization;

namespace Music
{
    // link element
    [XmlTypeAttribute(AnonymousType = true)]
    public class atomlink
    {
        [XmlAttribute]
        public string href { get; set; }

        [XmlAttribute]
        public string rel { get; set; }

        [XmlAttribute]
        public string type { get; set; }
    }
}
