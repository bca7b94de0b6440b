/*
 * Holds a plain text attribute. Set rejects null, so clearing goes through Remove instead, and two
 * helpers compare the current text.
 */
using System;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Represents a string attribute.
    /// </summary>
    public sealed class AttributeString : BaseAttribute
    {
        internal AttributeString(BaseElement parent, string name) : base(parent, name)
        {
            
        }
        internal AttributeString(BaseElement parent, AttributeString attribute) : base(parent, attribute)
        {
        }
        
        /// <summary>
        /// Set the string value of the attribute
        /// </summary>
        public void Set(string value)
        {
            // An empty string is allowed and counts as set; only null is rejected.
            if (value == null) throw new ArgumentNullException($"Attribute {Name} value cannot be Null. To remove attribute please use \"Remove()\" method instead.");
            SetRaw(value);
        }

        /// <summary>
        /// Returns the string value of the attribute. It returns "null" if the attribute is not set.
        /// The attribute used to be set via method SetCustomAttribute, GetCustomAttribute otherwise
        /// FormatException exception will be thrown.
        /// </summary>
        public string Get()
        {
            return Value;
        }

        /// <summary>
        /// Returns true if the value of the attribute equals the given string.
        /// </summary>
        public bool Equals(string value)
        {
            // When the attribute is unset, Get gives null, the null-conditional result is null,
            // and comparing it with true yields false. Matching uses invariant-culture rules and
            // is case-sensitive.
            return Get()?.Equals(value, StringComparison.InvariantCulture) == true;
        }

        /// <summary>
        /// Returns true if the value of the attribute is "true", ignoring case.
        /// </summary>
        public bool EqualsTrue()
        {
            // Accepts "true", "TRUE" or "True"; unset or any other text gives false.
            return Get()?.Equals("true", StringComparison.InvariantCultureIgnoreCase) == true;
        }
    }
}
