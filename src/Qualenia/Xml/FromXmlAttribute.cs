using System;

namespace Qualenia.Xml
{
    /// <summary>
    /// Marks a field or property that SetAttributesFromXml fills from the XML attribute named
    /// PropertyName, or from the attribute named like the member when PropertyName is not set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FromXmlAttribute : Attribute
    {
        public string PropertyName { get; set; }
    }

    /// <summary>
    /// Marks an enum whose values are written in XML by their XmlLiteral text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class XmlTypeAttribute : Attribute
    {
    }

    /// <summary>
    /// The text that stands for an enum value in XML.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class XmlLiteralAttribute : Attribute
    {
        public string StringLiteral { get; set; }
    }
}
