/*
 * Stores a size made of a whole number and a unit, such as "72pt", and parses it back into a
 * ValueType. Set writes the number followed by the lowercased unit name. Get pulls the first
 * digits-then-letters run out of the text with a regular expression, then converts the digits to
 * int and the letters to a Unit member.
 */
using System;
using System.Text.RegularExpressions;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Represents an attribute which can take integer and a unit value. E.g: 72pt or 2sp.
    /// </summary>
    public sealed class AttributeUnit : BaseAttribute
    {
        /// <summary>
        /// Unit related information stored in structure.
        /// </summary>
        public struct ValueType
        {
            public int Value { get; set; }
            public Unit Unit { get; set; }
        };

        /// <summary>
        /// The pattern is not anchored, so surrounding text is ignored: "-5sp" matches "5sp",
        /// dropping the sign, and "12.5sp" matches only "5sp".
        /// </summary>
        private readonly Regex m_ValueRegex = new Regex(@"(\d+)([a-zA-Z]+)");

        internal AttributeUnit(BaseElement parent, string name) : base(parent, name)
        {
        }

        internal AttributeUnit(BaseElement parent, AttributeUnit attribute) : base(parent, attribute)
        {
        }

        /// <summary>
        /// Sets the value of the unit attribute, e.g. to "23sp" or "72pt"
        /// </summary>
        public void Set(int value, Unit unit)
        {
            // A negative value writes a leading '-', which Get does not read back as part of the
            // number.
            SetRaw($"{value}{unit.ToString().ToLower()}");
        }

        /// <summary>
        /// Returns data structure containing the value with unit type.
        /// Returns null if the attribute is not set.
        /// Could also throw ArgumentException if the value is not the correct unit value or FormatException if it is a wrong type.
        ///
        /// The attribute used to be set via method SetCustomAttribute, GetCustomAttribute otherwise
        /// FormatException exception will be thrown.
        /// </summary>
        public ValueType? Get()
        {
            var rawValue = Value;
            if (rawValue == null)
                return null;
            
            var match = m_ValueRegex.Match(rawValue);
            if (!match.Success)
            {
                throw new ArgumentException($"Value \"{rawValue}\" must contain a number and unit type! The value must have been set using SetCustomAttribute method. Use GetCustomAttribute to get value instead.");
            }

            var value = new ValueType();
            
            try
            {
                // A digit run beyond the int range throws OverflowException, which is not caught
                // here.
                value.Value = Convert.ToInt32(match.Groups[1].Value);
            }
            catch (FormatException e)
            {
                throw new FormatException($"Unable to get integer value from attribute {Name}:{match.Groups[1].Value}. The value must have been set using SetCustomAttribute method. Use GetCustomAttribute to get value instead.", e);
            }
            
            try
            {
                // Group 2 is matched against Unit member names ignoring case, so upper- and
                // lower-case letters parse alike.
                value.Unit = (Unit) Enum.Parse(typeof(Unit), match.Groups[2].Value,true);
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException($"Unable to get Unit enum value from attribute {Name}:{match.Groups[2].Value}. The value must have been set using SetCustomAttribute method. Use GetCustomAttribute to get value instead.", e);
            }

            return value;
        }
    }
}
