/*
 * Reads loader data from XmlElement trees. Child lookups see only direct element children, matched
 * by exact name. The Required and Only variants throw an XmlException that names the element.
 * SetAttributesFromXml walks the target's type chain and binds each [FromXml] member found there.
 * It sends the attribute's text through Convert, which builds arrays, strings, enums, bools and
 * other IConvertible values. Convert reports any conversion failure as an XmlException carrying
 * the attribute name, its text and the element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Qualenia.Xml
{
    /// <summary>
    /// Reading helpers over XmlElement and the [FromXml] binder used by every XML loader.
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// NonPublic lets private [FromXml] fields bind. DeclaredOnly is added where this is used,
        /// so each level of the type chain gives only its own members, and base-class private
        /// members are reached once.
        /// </summary>
        private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static IEnumerable<XmlElement> GetElements(this XmlElement element)
        {
            // OfType drops text, whitespace and comment nodes. Grandchildren are never returned.
            return element.ChildNodes.OfType<XmlElement>();
        }

        public static IEnumerable<XmlElement> GetElements(this XmlElement element, string name)
        {
            return element.GetElements().Where(e => e.Name == name);
        }

        /// <summary>
        /// The first child element with this name, or null.
        /// </summary>
        public static XmlElement GetChildElement(this XmlElement element, string name)
        {
            return element.GetElements(name).FirstOrDefault();
        }

        public static bool HasElement(this XmlElement element, string name)
        {
            return element.GetChildElement(name) != null;
        }

        public static XmlElement GetRequiredElement(this XmlElement element, string name)
        {
            var child = element.GetChildElement(name);
            if (child == null)
            {
                throw new XmlException(string.Format("Element <{0}> requires a child <{1}>", element.Name, name));
            }
            return child;
        }

        public static string GetRequiredAttribute(this XmlElement element, string name)
        {
            // GetAttribute cannot tell a missing attribute from an empty one, so presence is
            // checked first. A present but empty attribute passes and returns empty text.
            if (!element.HasAttribute(name))
            {
                throw new XmlException(string.Format("Element <{0}> requires the attribute {1}", element.Name, name));
            }
            return element.GetAttribute(name);
        }

        public static XmlElement OnlyChildElement(this XmlElement element)
        {
            var children = element.GetElements().ToList();
            // Only element nodes count, so surrounding whitespace or comments do not break the
            // exactly-one rule.
            if (children.Count != 1)
            {
                throw new XmlException(string.Format("Element <{0}> must hold exactly one element, it holds {1}", element.Name, children.Count));
            }
            return children[0];
        }

        /// <summary>
        /// Sets each [FromXml] field and property of the object whose attribute is present on the
        /// element; members without an attribute keep their values.
        /// </summary>
        public static void SetAttributesFromXml(this object target, XmlElement element)
        {
            for (var type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var member in type.GetMembers(MemberFlags | BindingFlags.DeclaredOnly))
                {
                    var fromXml = member.GetCustomAttribute<FromXmlAttribute>();
                    if (fromXml == null)
                    {
                        continue;
                    }
                    // An explicit PropertyName wins over the member's own name.
                    var name = fromXml.PropertyName ?? member.Name;
                    if (!element.HasAttribute(name))
                    {
                        continue;
                    }
                    var text = element.GetAttribute(name);
                    // The attribute's usage limits it to fields and properties, so these two
                    // branches cover every member that reaches this point.
                    if (member is FieldInfo field)
                    {
                        field.SetValue(target, Convert(text, field.FieldType, element, name));
                    }
                    else if (member is PropertyInfo property)
                    {
                        property.SetValue(target, Convert(text, property.PropertyType, element, name));
                    }
                }
            }
        }

        private static object Convert(string text, Type type, XmlElement element, string name)
        {
            try
            {
                if (type.IsArray)
                {
                    var itemType = type.GetElementType();
                    // RemoveEmptyEntries drops empty pieces between commas, so "1,2,,3" for an
                    // int[] gives the parts "1", "2", "3" and a three-item array. Each part goes
                    // back through Convert with the item type.
                    var parts = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
                    var array = Array.CreateInstance(itemType, parts.Length);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        array.SetValue(Convert(parts[i], itemType, element, name), i);
                    }
                    return array;
                }
                // Strings keep their text untrimmed. Every other type is trimmed before parsing.
                if (type == typeof(string))
                {
                    return text;
                }
                if (type.IsEnum)
                {
                    return ParseEnum(text.Trim(), type);
                }
                if (type == typeof(bool))
                {
                    // bool.Parse takes "true" or "false" in any case, but not "1" or "0".
                    return bool.Parse(text.Trim());
                }
                // InvariantCulture makes "1.5" read as one and a half whatever the machine's
                // locale.
                return System.Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (!(ex is XmlException))
            {
                // The filter lets an XmlException from a nested array item pass through unwrapped.
                // A failing item is therefore reported once, with its own text.
                throw new XmlException(string.Format("Attribute {0}=\"{1}\" of <{2}> is not a valid {3}", name, text, element.Name, type.Name), ex);
            }
        }

        private static object ParseEnum(string text, Type type)
        {
            if (type.GetCustomAttribute<XmlTypeAttribute>() != null)
            {
                // Literals are matched case-sensitively against each field's XmlLiteral text,
                // falling back to the field name. If nothing matches, First throws, and Convert
                // reports that as invalid.
                var values = text.Split(',').Select(v => v.Trim()).Select(v =>
                    type.GetFields(BindingFlags.Public | BindingFlags.Static)
                        .First(f => (f.GetCustomAttribute<XmlLiteralAttribute>()?.StringLiteral ?? f.Name) == v)
                        .GetValue(null));
                // The matched values are ORed. With literals "a" = 1 and "b" = 4, the text "a, b"
                // gives 5.
                return Enum.ToObject(type, values.Aggregate(0L, (acc, v) => acc | System.Convert.ToInt64(v)));
            }
            // Enum.Parse ignores case and also accepts comma lists and numeric text.
            return Enum.Parse(type, text, true);
        }
    }
}
