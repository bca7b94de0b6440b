/*
 * Stores a true/false attribute as lowercase text and reads it back into a nullable bool, where
 * null means the attribute has no value.
 */
using System;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Represents a boolean attribute.
    /// </summary>
    public sealed class AttributeBoolean : BaseAttribute
    {
        internal AttributeBoolean(BaseElement parent, string name) : base(parent, name)
        {
        }

        internal AttributeBoolean(BaseElement parent, AttributeBoolean attribute) : base(parent, attribute)
        {
        }

        /// <summary>
        /// Sets the value of the boolean attribute. If the value is set to true then output will be "android:bool=true".
        /// </summary>
        public void Set(bool value)
        {
            // bool.ToString gives "True" or "False"; lowering it writes "true" or "false".
            SetRaw(value.ToString().ToLower());
        }

        /// <summary>
        /// Returns the boolean value of the attribute. The method returns "null" if the attribute is not set.
        /// If the value is not correct, e.g. not boolean then FormatException is thrown.
        ///
        /// The attribute used to be set via method SetCustomAttribute, GetCustomAttribute otherwise
        /// FormatException exception will be thrown.
        /// </summary>
        public bool? Get()
        {
            var rawValue = Value;
            if (rawValue == null)
                return null;
            
            // The first letter is upper-cased before parsing, so "true" becomes "True"; an empty
            // value has no first character and throws IndexOutOfRangeException here instead of
            // reaching the parse.
            rawValue = char.ToUpper(rawValue[0]) + rawValue.Substring(1);
            
            try
            {
                return bool.Parse(rawValue);
            }
            catch (FormatException e)
            {
                // Only a FormatException from parsing is wrapped, with the attribute name and raw
                // text added to the message.
                throw new FormatException($"Unable to get boolean value from attribute {Name}:{rawValue}. The value must have been set using SetCustomAttribute method. Use GetCustomAttribute to get value instead.", e);
            }
        }
    }
}
