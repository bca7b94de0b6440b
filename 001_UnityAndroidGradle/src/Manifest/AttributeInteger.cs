/*
 * Stores a whole-number attribute as decimal text and reads it back as a nullable int, where null
 * means unset.
 */
using System;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Represents an integer attribute.
    /// </summary>
    public sealed class AttributeInteger : BaseAttribute
    {
        internal AttributeInteger(BaseElement parent, string name) : base(parent, name)
        {
        }

        internal AttributeInteger(BaseElement parent, AttributeInteger attribute) : base(parent, attribute)
        {
        }

        /// <summary>
        /// Sets the integer value of the attribute.
        /// </summary>
        public void Set(int value)
        {
            SetRaw(value.ToString());
        }

        /// <summary>
        /// Returns integer value of the attribute. The method returns "null" if the attribute is not set.
        /// Could also throw FormatException if the value is not integer.
        ///
        /// The attribute used to be set via method SetCustomAttribute, GetCustomAttribute otherwise
        /// FormatException exception will be thrown.
        /// </summary>
        public int? Get()
        {
            var rawValue = Value;
            if (rawValue == null)
                return null;

            try
            {
                // Convert.ToInt32 rejects non-numeric text with FormatException, which is wrapped
                // below. Text outside the int range, such as "3000000000", throws
                // OverflowException, which is not caught here.
                return Convert.ToInt32(rawValue);
            }
            catch (FormatException e)
            {
                throw new FormatException($"Unable to get integer value from attribute {Name}:{rawValue}. The value must have been set using SetCustomAttribute method. Use GetCustomAttribute to get value instead.", e);
            }
        }
    }
}
