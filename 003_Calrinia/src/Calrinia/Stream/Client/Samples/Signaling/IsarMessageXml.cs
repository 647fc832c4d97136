using UnityEngine;

namespace Calrinia.Stream.Client.Samples.Signaling
{
    // Xml structure to hold element parsed from xml nodes
    internal class XmlElement
    {
        public string Name;

        /// <summary>
        /// Starts empty rather than null, so attributes can be added without a null check.
        /// </summary>
        public System.Collections.Generic.List<XmlAttribute> Attributes = new System.Collections.Generic.List<XmlAttribute>();

        public string Content;
    }

    // Xml structure to hold attributes parsed from xml nodes
    internal class XmlAttribute
    {
        public string Name;

        public string Value;
    }
}
