/*
 * Stores a single enum member as text and reads it back. The text is the member's Description
 * attribute if it has one, otherwise the member name, with the first letter lowered. Get first
 * looks for an exact match against descriptions and names, then falls back to a case-insensitive
 * parse of the member name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Represents an enum string attribute.
    /// </summary>
    public sealed class AttributeEnumString<T> : BaseAttribute where T : Enum
    {
        internal AttributeEnumString(
            BaseElement parent, string name) : base(parent, name)
        {
        }

        internal AttributeEnumString(
            BaseElement parent, AttributeEnumString<T> attribute) : base(parent, attribute)
        {
        }

        /// <summary>
        /// Sets the value of the enum string attribute.
        /// </summary>
        public void Set(T value)
        {
            // The zero member of T is rejected with an ArgumentException, so Set never stores it.
            if (EqualityComparer<T>.Default.Equals(value, default(T)))
            {
                throw new ArgumentException("Value cannot be set to: " + default(T) + "!");
            }
            
            var stringValue = GetDescriptionFromValue(value);
            // For a member FooBar with no description, this writes "fooBar".
            stringValue = char.ToLower(stringValue[0]) + stringValue.Substring(1);

            SetRaw(stringValue);
        }
        
        /// <summary>
        /// Returns Enum value of the attribute. The method returns "null" if the attribute was not set.
        /// Could also throw ArgumentException if the value is not the correct enum
        /// or FormatException if it is a wrong type, e.g. "android:isActive="string"" when boolean is expected.
        ///
        /// The attribute used to be set via method SetCustomAttribute, GetCustomAttribute otherwise
        /// FormatException exception will be thrown.
        /// </summary>
        public T Get()
        {
            var rawValue = Value;
            if (rawValue == null)
            {
                // Unset returns default(T), the zero member of T.
                return default;
            }

            T result = default;
            // Descriptions and names are compared case-sensitively here, so "fooBar" does not
            // match the name FooBar and falls through to the parse below, which ignores case and
            // finds it.
            if (GetValueFromDescription(rawValue, ref result))
            {
                return result;
            }

            try
            {
                return (T) Enum.Parse(typeof(T), rawValue, true);
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException($"Unable to get {typeof(T).Name} enum value from attribute {Name}:{rawValue}. The value must have been set using SetCustomAttribute method. Use GetCustomAttribute to get value instead.", e);
            }
        }
        
        private static string GetDescriptionFromValue(T value)
        {
            // Single throws if no public static field of the enum equals the value, as with an
            // undefined or combined value, or if more than one field does.
            var fi = value.GetType().GetFields(BindingFlags.Static | BindingFlags.Public).Single(x => x.GetValue(null).Equals(value));
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }
        
        private static bool GetValueFromDescription(string description, ref T result)
        {
            // A member that has a Description is matched only by that description, never by its
            // name.
            foreach (var fieldInfo in typeof(T).GetFields())
            {
                if (Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                    {
                        result = (T)fieldInfo.GetValue(null);
                        return true;
                    }
                }
                else
                {
                    if (fieldInfo.Name == description)
                    {
                        result = (T) fieldInfo.GetValue(null);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
