/*
 * Stores a list of enum members as one text value with members separated by '|', and parses it
 * back into an array. Set writes the text both to the parent's custom attributes and to this
 * attribute's own raw value, while Get reads only the raw value.
 */
using System;
using System.Linq;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Represents an enum array attribute.
    /// </summary>
    public sealed class AttributeEnumArray<T> : BaseAttribute where T : Enum
    {
        private const string Separator = "|";

        internal AttributeEnumArray(BaseElement parent, string name) : base(parent, name)
        {
        }

        internal AttributeEnumArray(BaseElement parent, AttributeEnumArray<T> attribute) : base(parent, attribute)
        {
        }

        /// <summary>
        /// Sets the value of the enum array attribute. The names of the enum values, each starting with a lower case letter, are joined by '|'.
        /// The value is also stored as a custom attribute of the parent element,
        /// so it is always overwritten with most up to date value.
        /// </summary>
        public void Set(T[] values)
        {
            // Null and empty arrays are rejected, so a value written here always has at least one
            // member.
            if (values == null || values.Length == 0)
            {
                throw new ArgumentException("Value array must contain at least one element!");
            }
            
            // Each member name gets a lower-case first letter; for example, members FooBar and Baz
            // become "fooBar|baz".
            var rawValue = string.Join(Separator, Array.ConvertAll(values, x => char.ToLower(x.ToString()[0]) + x.ToString().Substring(1)));
            // The custom attribute is written before SetRaw, so both hold the same text.
            Parent.SetCustomAttribute(Name, rawValue);
            SetRaw(rawValue);
        }

        /// <summary>
        /// Returns array of Enum value of the attribute. The method returns empty array if the attribute was not set.
        /// Could also throw ArgumentException  if the value is not correct.
        ///
        /// The attribute used to be set via method SetCustomAttribute, GetCustomAttribute otherwise
        /// FormatException exception will be thrown.
        /// </summary>
        public T[] Get()
        {
            var rawValue = Value;
            if (rawValue == null)
            {
                return new T[0];
            }
            
            // Splitting "fooBar|baz" gives two parts; each is parsed ignoring case, so "fooBar"
            // matches FooBar.
            var enumPartsRaw = rawValue.Split(Separator);
            var enumParts = new T[enumPartsRaw.Length];

            for (var i = 0; i < enumPartsRaw.Length; i++)
            {
                try
                {
                    enumParts[i] = (T) Enum.Parse(typeof(T), enumPartsRaw[i], true);
                }
                catch (ArgumentException e)
                {
                    // The first part that fails to parse stops the loop and is named in the
                    // message.
                    throw new ArgumentException($"Unable to get {typeof(T).Name} enum value from one of attribute {Name} values: {enumPartsRaw[i]}. The value must have been set using SetCustomAttribute method. Use GetCustomAttribute to get value instead.", e);
                }
            }

            return enumParts;
        }
    }
}
