/*
 * Reflection helpers for ManifestTemplateConverter: they list an element's child element lists,
 * all its children, its typed attribute properties, compare attribute values, and write an
 * attribute's typed value as C# source text for the generated setter calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Unity.Android.Gradle.Manifest
{
    internal static class ManifestTemplateConverterUtils
    {
        /// <summary>
        /// Public ElementsList properties of the element's own class, such as ActivityList;
        /// CustomElements is left out because the converter handles it separately.
        /// </summary>
        internal static List<PropertyInfo> GetChildElementListProperties(BaseElement element)
        {
            return element.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name != nameof(BaseElement.CustomElements) && p.PropertyType.IsGenericType &&
                            p.PropertyType.GetGenericTypeDefinition() == typeof(ElementsList<>))
                .ToList();
        }

        /// <summary>
        /// Default children, then the children of every element list, then custom children.
        /// </summary>
        internal static List<BaseElement> GetAllChildElements(BaseElement element)
        {
            var children = element.DefaultElements.ToList().Cast<BaseElement>().ToList();
            foreach (IList list in element.ElementLists)
                children.AddRange(list.Cast<BaseElement>());
            children.AddRange(element.CustomElements.ToList().Cast<BaseElement>());
            return children;
        }

        /// <summary>
        /// True when both elements hold the same set attribute names with the same values.
        /// </summary>
        internal static bool AttributesIdentical(BaseElement a, BaseElement b)
        {
            var attributesA = a.GetAllAttributes();
            var attributesB = b.GetAllAttributes();
            return attributesA.Count == attributesB.Count &&
                   attributesA.All(attrA => attributesB.Any(attrB => attrB.Name == attrA.Name && attrB.Value == attrA.Value));
        }

        /// <summary>
        /// The element's Attributes container, or null for an element without one.
        /// </summary>
        internal static object GetAttributesObject(BaseElement element)
        {
            return element.GetType().GetProperty("Attributes", BindingFlags.Public | BindingFlags.Instance)?.GetValue(element);
        }

        /// <summary>
        /// Typed attribute properties of the element's Attributes container.
        /// </summary>
        internal static List<PropertyInfo> GetAttributeProperties(BaseElement element)
        {
            var attributes = GetAttributesObject(element);
            if (attributes == null)
                return new List<PropertyInfo>();
            return attributes.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => typeof(BaseAttribute).IsAssignableFrom(p.PropertyType))
                .ToList();
        }

        /// <summary>
        /// For example activityM3.Attributes.Exported.Set(true);
        /// </summary>
        internal static string GetAttributeStringSetter(string elementVarName, PropertyInfo attributeProperty, BaseAttribute attribute)
        {
            return elementVarName + ".Attributes." + attributeProperty.Name + ".Set(" + GetAttributeValueString(attribute) + ");";
        }

        /// <summary>
        /// The typed value of the attribute as C# argument text: "text", true, 5, 1.5f,
        /// ScreenOrientation.Portrait, new string[] { "a" }, new ConfigChanges[] { ConfigChanges.Locale }
        /// or 72, Unit.Pt. An untyped attribute gives its raw value in quotes.
        /// </summary>
        internal static string GetAttributeValueString(BaseAttribute attribute)
        {
            if (attribute is AttributeUnit unitAttribute)
            {
                var unitValue = unitAttribute.Get().Value;
                return $"{unitValue.Value}, {nameof(Unit)}.{unitValue.Unit}";
            }

            var getMethod = attribute.GetType().GetMethod("Get", Type.EmptyTypes);
            return GetValueString(getMethod.Invoke(attribute, null));
        }

        static string GetValueString(object value)
        {
            switch (value)
            {
                case string text:
                    return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                case bool boolean:
                    return boolean ? "true" : "false";
                case float number:
                    return number.ToString(CultureInfo.InvariantCulture) + "f";
                case int number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case Enum enumValue:
                    return enumValue.GetType().Name + "." + enumValue;
                case Array array:
                    var elementType = array.GetType().GetElementType();
                    var typeName = elementType == typeof(string) ? "string" : elementType.Name;
                    return "new " + typeName + "[] { " + string.Join(", ", array.Cast<object>().Select(GetValueString)) + " }";
                default:
                    return "null";
            }
        }
    }
}
