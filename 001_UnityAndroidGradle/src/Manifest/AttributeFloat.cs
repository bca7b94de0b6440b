/*
 * Stores a decimal attribute as invariant-culture text and reads it back as a nullable float,
 * where null means unset.
 */
using System;
using System.Globalization;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Represents a float attribute.
    /// </summary>
    public sealed class AttributeFloat : BaseAttribute
    {
        internal AttributeFloat(BaseElement parent, string name) : base(parent, name)
        {
        }

        internal AttributeFloat(BaseElement parent, AttributeFloat attribute) : base(parent, attribute)
        {
        }

        /// <summary>
        /// Sets the value of the float attribute.
        /// Invariant culture is used so floats should always be formatted with '.'
        /// </summary>
        public void Set(float value)
        {
            // Invariant culture keeps a '.' separator whatever the machine's culture; 1.5f is
            // written as "1.5".
            SetRaw(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets the value of the float attribute.
        /// Returns float value or null if attribute was not set.
        /// Could also throw FormatException if the value is not a float.
        ///
        /// The attribute used to be set via method SetCustomAttribute, GetCustomAttribute otherwise
        /// FormatException exception will be thrown.
        /// </summary>
        public float? Get()
        {
            var rawValue = Value;
            if (rawValue == null)
                return null;

            try
            {
                // The text is parsed as a double with invariant culture and then narrowed to
                // float, so digits beyond float precision are lost.
                return (float) Convert.ToDouble(rawValue, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                // Only FormatException is wrapped; other exceptions from the conversion pass
                // through unchanged.
                throw new FormatException($"Unable to get float value from attribute {Name}:{rawValue}. The value must have been set using SetCustomAttribute method. Use GetCustomAttribute to get value instead.", e);
            }
        }
    }
}
