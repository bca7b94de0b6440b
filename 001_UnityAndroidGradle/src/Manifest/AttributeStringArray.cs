/*
 * Stores a list of strings as one text value joined by ';' and splits it back into a trimmed
 * array.
 */
using System;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Represents a string array attribute. The values are split by ';'.
    /// </summary>
    public sealed class AttributeStringArray : BaseAttribute
    {
        private const string Separator = ";";

        internal AttributeStringArray(BaseElement parent, string name) : base(parent, name)
        {
        }

        internal AttributeStringArray(BaseElement parent, AttributeStringArray attribute) : base(parent, attribute)
        {
        }

        /// <summary>
        /// Sets the array of string values joined by ';'
        /// E.g: "unity, ar, st" would be stored as "unity;ar;st" and returned as android:host="unity;ar;st"
        /// If an array of one element is set e.g: "unity" then attribute will be returned not containing any ';'
        /// </summary>
        public void Set(string[] values)
        {
            // Null and empty arrays are rejected, so Set always stores at least one entry.
            if (values == null || values.Length == 0)
            {
                throw  new ArgumentException("Array must contain at least one element!");
            }
            
            // Entries are joined as given, without trimming; a null entry is joined as an empty
            // string.
            SetRaw(string.Join(Separator, values));
        }
        
        /// <summary>
        /// Gets the array of strings with no leading or trailing white spaces.
        /// Returns an empty array if the attribute is not set.
        /// </summary>
        public string[] Get()
        {
            var rawValue = Value;
            // Unset gives an empty array. An entry that itself contains ';' comes back as several
            // entries.
            var attributes = rawValue == null ? new string[0] : rawValue.Split(Separator);
            for (var i = 0; i < attributes.Length; i++)
            {
                // Trimming happens only on read: {"a", " b"} is stored as "a; b" and returned as
                // {"a", "b"}.
                attributes[i] = attributes[i].Trim();
            }

            return attributes;
        }
    }
}
