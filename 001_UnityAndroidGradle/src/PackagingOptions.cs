/*
 * Models a packagingOptions block as a flat list of repeated string properties, each named
 * doNotStrip, exclude, merge or pickFirst. For each name, the public Add, Get, GetList and Remove
 * methods forward to shared helpers that filter Elements by property name and value. Adding
 * rejects a null value and skips an exact duplicate, and removing drops the first element with
 * that name and value. The overrides at the end produce the text of the Add or Get call that
 * recreates or finds an element. SetCustomPropertyIfSupported builds a property for one of the
 * four names from a name and value string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Represent the packagingOptions block in gradle file.
    /// </summary>
    public sealed class PackagingOptions : BaseBlock
    {
        /// <summary>
        /// These four names are the only property names this class creates or recognizes. Each is
        /// the element name of the property and also the switch key in the overrides below.
        /// </summary>
        private const string k_DoNotStrip = "doNotStrip";
        private const string k_Exclude = "exclude";
        private const string k_Merge = "merge";
        private const string k_PickFirst = "pickFirst";

        /// <summary>
        /// Default constructor of <see cref="PackagingOptions"/>.
        /// </summary>
        public PackagingOptions() : base("packagingOptions")
        {
        }

        /// <summary>
        /// Copy constructor of <see cref="PackagingOptions"/>.
        /// </summary>
        /// <param name="packagingOptions"></param>
        private PackagingOptions(PackagingOptions packagingOptions) : base(packagingOptions)
        {
        }

        /// <summary>
        /// Deeply clones this instance.
        /// </summary>
        /// <returns>A new instance of <see cref="PackagingOptions"/></returns>
        internal override BaseElement Clone()
        {
            var clonedPackagingOptions = new PackagingOptions(this);
            clonedPackagingOptions.SetCopiedDependencies();
            return clonedPackagingOptions;
        }

        /// <summary>
        /// Adds specified value to the "doNotStrip" property and returns the added instance.
        /// </summary>
        /// <param name="value">String value to set.</param>
        /// <returns>Instance of added <see cref="PropertyString"/>. Null if value already exists.</returns>
        public PropertyString AddDoNotStrip(string value)
        {
            // A null value throws ArgumentNullException. The duplicate check compares both the
            // name and the value returned by Get, as described in AddStringProperty.
            return AddStringProperty(k_DoNotStrip, value);
        }

        /// <summary>
        /// Gets all "doNotStrip" properties in this <see cref="PackagingOptions"/>.
        /// </summary>
        /// <returns>Instances of <see cref="PropertyString"/>.</returns>
        public IReadOnlyList<PropertyString> GetDoNotStripList()
        {
            // ToList builds a new list on each call, so elements added later do not show up in a
            // list already returned.
            return GetStringPropertiesValues(k_DoNotStrip);
        }

        /// <summary>
        /// Removes the specified "doNotStrip" value if that exists.
        /// </summary>
        /// <param name="value">String value to be removed. This string value must match the raw value exactly.</param>
        public void RemoveDoNotStrip(string value)
        {
            // When no element matches, nothing happens. A null value throws.
            RemoveStringProperty(k_DoNotStrip, value);
        }

        /// <summary>
        /// Gets specific "doNotStrip" property by its value.
        /// </summary>
        /// <param name="value">Property Value to find.</param>
        /// <returns>Null if not found, <see cref="PropertyString"/> otherwise.</returns>
        public PropertyString GetDoNotStripProperty(string value)
        {
            // The lookup compares raw text, as described in GetStringProperty, and only the first
            // match is returned.
            return GetStringProperty(k_DoNotStrip, value);
        }

        /// <summary>
        /// Adds specified value to the "exclude" property and returns the added instance.
        /// </summary>
        /// <param name="value">String value to set.</param>
        /// <returns>Instance of added <see cref="PropertyString"/>. Null if value already exists.</returns>
        public PropertyString AddExclude(string value)
        {
            return AddStringProperty(k_Exclude, value);
        }

        /// <summary>
        /// Gets all "exclude" properties in this <see cref="PackagingOptions"/>.
        /// </summary>
        /// <returns>Instances of <see cref="PropertyString"/>.</returns>
        public IReadOnlyList<PropertyString> GetExcludeList()
        {
            return GetStringPropertiesValues(k_Exclude);
        }

        /// <summary>
        /// Removes the specified "exclude" value if that exists.
        /// </summary>
        /// <param name="value">String value to be removed. This string value must match the raw value exactly.</param>
        public void RemoveExclude(string value)
        {
            RemoveStringProperty(k_Exclude, value);
        }

        /// <summary>
        /// Gets specific "exclude" property by its value.
        /// </summary>
        /// <param name="value">Property Value to find.</param>
        /// <returns>Null if not found, <see cref="PropertyString"/> otherwise.</returns>
        public PropertyString GetExcludeProperty(string value)
        {
            return GetStringProperty(k_Exclude, value);
        }

        /// <summary>
        /// Adds specified value to the "merge" property and returns the added instance.
        /// </summary>
        /// <param name="value">String value to set.</param>
        /// <returns>Instance of added <see cref="PropertyString"/>. Null if value already exists.</returns>
        public PropertyString AddMerge(string value)
        {
            return AddStringProperty(k_Merge, value);
        }

        /// <summary>
        /// Gets all "merge" properties in this <see cref="PackagingOptions"/>.
        /// </summary>
        /// <returns>Instances of <see cref="PropertyString"/>.</returns>
        public IReadOnlyList<PropertyString> GetMergeList()
        {
            return GetStringPropertiesValues(k_Merge);
        }

        /// <summary>
        /// Removes the specified "merge" value if that exists.
        /// </summary>
        /// <param name="value">String value to be removed. This string value must match the raw value exactly.</param>
        public void RemoveMerge(string value)
        {
            RemoveStringProperty(k_Merge, value);
        }

        /// <summary>
        /// Gets specific "merge" property by its value.
        /// </summary>
        /// <param name="value">Property Value to find.</param>
        /// <returns>Null if not found, <see cref="PropertyString"/> otherwise.</returns>
        public PropertyString GetMergeProperty(string value)
        {
            return GetStringProperty(k_Merge, value);
        }

        /// <summary>
        /// Adds specified value to the "pickFirst" property and returns the added instance.
        /// </summary>
        /// <param name="value">String value to set.</param>
        /// <returns>Instance of added <see cref="PropertyString"/>. Null if value already exists.</returns>
        public PropertyString AddPickFirst(string value)
        {
            return AddStringProperty(k_PickFirst, value);
        }

        /// <summary>
        /// Gets all "pickFirst" properties in this <see cref="PackagingOptions"/>.
        /// </summary>
        /// <returns>Instances of <see cref="PropertyString"/>.</returns>
        public IReadOnlyList<PropertyString> GetPickFirstList()
        {
            return GetStringPropertiesValues(k_PickFirst);
        }

        /// <summary>
        /// Gets specific "pickFirst" property by its value.
        /// </summary>
        /// <param name="value">Property Value to find.</param>
        /// <returns>Null if not found, <see cref="PropertyString"/> otherwise.</returns>
        public PropertyString GetPickFirstProperty(string value)
        {
            return GetStringProperty(k_PickFirst, value);
        }

        /// <summary>
        /// Removes the specified "pickFirst" value if that exists.
        /// </summary>
        /// <param name="value">String value to be removed. This string value must match the raw value exactly.</param>
        public void RemovePickFirst(string value)
        {
            RemoveStringProperty(k_PickFirst, value);
        }

        internal PropertyString AddStringProperty(string propertyName, string value)
        {
            // This throws before any lookup, so a null value never reaches the duplicate check or
            // the list.
            if (value == null)
                throw new ArgumentNullException(nameof(value), $"Null value provided when trying to add {propertyName} property.");

            // Duplicates are matched by name together with the value from Get. So exclude a and
            // merge a can both exist, while a second exclude a returns null without adding
            // anything.
            var hasDuplicate = Elements.Any(e => e is PropertyString p && p.GetName() == propertyName && p.Get() == value);
            if (hasDuplicate)
                return null;

            // The property is created with its value already set and AssignType.None. It is then
            // passed to AddIfDoesntExist, whose result is returned.
            var property = new PropertyString(propertyName, value, AssignType.None);
            return AddIfDoesntExist(property);
        }

        private IReadOnlyList<PropertyString> GetStringPropertiesValues(string propertyName)
        {
            // A null or empty name gives null rather than an empty list. A valid name with no
            // matches gives an empty list.
            if (string.IsNullOrEmpty(propertyName))
                return null;

            return Elements.Where(e => e is PropertyString p && p.GetName() == propertyName)
                .Select(e => (PropertyString)e)
                .ToList();
        }

        private PropertyString GetStringProperty(string propertyName, string value)
        {
            if (string.IsNullOrEmpty(propertyName))
                return null;

            // Matching here compares raw text, not the value from Get. When RawValue is null, the
            // value is wrapped in single quotes before it is compared with GetRaw; otherwise
            // GetRaw is compared with the value unchanged. A search for a therefore looks for 'a'
            // when no raw text is set. Only the first match is returned.
            return Elements.Where(e => e is PropertyString p && p.GetName() == propertyName)
                .Select(e => (PropertyString)e)
                .FirstOrDefault(e => e.RawValue == null ? e.GetRaw() == $"'{value}'" : e.GetRaw() == value);
        }

        private void RemoveStringProperty(string propertyName, string value)
        {
            // A null value throws here too, the same as in AddStringProperty.
            if (value == null)
                throw new ArgumentNullException(nameof(value), $"Null value provided when trying to remove {propertyName} property.");

            // Unlike GetStringProperty, removal compares the value from Get. Only the first match
            // is removed, so elements repeated under one name need repeated calls.
            var match = Elements.FirstOrDefault(e => e is PropertyString p && p.GetName() == propertyName && p.Get() == value);
            if (match != null)
                RemoveElement(match.GetID());
        }

        /// <summary>
        /// Overrides the BaseElement GetCustomElementAdder method to provide a custom element creator string if a match is successful.
        /// See <see cref="BaseElement.GetCustomElementAdder(BaseElement)"/>.
        /// </summary>
        /// <param name="addedElement">Element to compare</param>
        /// <returns>Element creator string</returns>
        internal override string GetCustomElementAdder(BaseElement addedElement)
        {
            if (addedElement is BaseProperty basePropertyElement)
            {
                var name = basePropertyElement.GetName();

                // Two forms are produced. When the property carries raw text, the call adds an
                // empty value and then applies the processed raw text through SetRaw. Otherwise
                // the property's value string is passed straight to the Add method, so an exclude
                // property with no raw text gives AddExclude with its value string inside the
                // parentheses.
                if (basePropertyElement.RawValue != null)
                {
                    var value = basePropertyElement.GetRaw();
                    value = value.GetRawValueBlock();
                    switch (name)
                    {
                        case k_Exclude:
                            return $"AddExclude(string.Empty).SetRaw({value})";
                        case k_Merge:
                            return $"AddMerge(string.Empty).SetRaw({value})";
                        case k_PickFirst:
                            return $"AddPickFirst(string.Empty).SetRaw({value})";
                        case k_DoNotStrip:
                            return $"AddDoNotStrip(string.Empty).SetRaw({value})";
                    }
                }
                else
                {
                    var elementValue = basePropertyElement.GetPropertyValueString();
                    switch (name)
                    {
                        case k_Exclude:
                            return $"AddExclude({elementValue})";
                        case k_Merge:
                            return $"AddMerge({elementValue})";
                        case k_PickFirst:
                            return $"AddPickFirst({elementValue})";
                        case k_DoNotStrip:
                            return $"AddDoNotStrip({elementValue})";
                    }
                }
            }

            // Elements that are not properties, and properties with names outside the four
            // constants, give null.
            return null;
        }

        internal override string GetCustomElementGetter(BaseElement element)
        {
            if (element is BaseProperty basePropertyElement)
            {
                // The value text is chosen the same way as in GetCustomElementAdder. Here, though,
                // both forms go into a single Get call, with no SetRaw step.
                var elementValue = basePropertyElement.RawValue == null
                    ? basePropertyElement.GetPropertyValueString()
                    : basePropertyElement.GetRaw().GetRawValueBlock();

                var name = basePropertyElement.GetName();

                switch (name)
                {
                    case k_Exclude:
                        return $"GetExcludeProperty({elementValue})";
                    case k_Merge:
                        return $"GetMergeProperty({elementValue})";
                    case k_PickFirst:
                        return $"GetPickFirstProperty({elementValue})";
                    case k_DoNotStrip:
                        return $"GetDoNotStripProperty({elementValue})";
                }
            }

            return null;
        }

        internal override BaseProperty SetCustomPropertyIfSupported(string name, string value)
        {
            // Only the four constant names are handled. Any other name returns null, and no
            // element is added.
            switch (name)
            {
                case k_Exclude:
                case k_Merge:
                case k_PickFirst:
                case k_DoNotStrip:
                    // Unlike AddStringProperty, this path has no null check and no duplicate check
                    // in this method, and it adds through AddElement rather than AddIfDoesntExist.
                    // The value passes through TrimStringQuotes before Set.
                    var property = new PropertyString(name, AssignType.None);
                    value = value.TrimStringQuotes();
                    property.Set(value);
                    AddElement(property);
                    return property;
            }

            return null;
        }
    }
}
