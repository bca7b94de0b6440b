/*
 * Base for every typed attribute: it keeps the owning element, the attribute name, the raw text
 * value and a version counter. Subclasses write through SetRaw, which bumps the version, and read
 * the Value property; UpdateValue replaces the text without touching the version.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Common ancestor to all attribute types, holding the element name and provides to all types a method to remove the attribute.
    /// </summary>
    public abstract class BaseAttribute
    {
        private protected const string GetValueErrorMessageSuffix = "The value must have been set using SetCustomAttribute method. Use GetCustomAttribute to get value instead.";
        private string m_Value;
        
        private protected BaseElement Parent { get; }

        /// <summary>
        /// Name of the attribute.
        /// </summary>
        public string Name { get; }
        
        internal string Value => m_Value;
        /// <summary>
        /// Starts at 0 and rises by one on each SetRaw, so 0 means SetRaw never ran on this
        /// attribute or on the one it was copied from.
        /// </summary>
        internal int Version { get; private set; } = 0;

        internal BaseAttribute(BaseElement parent, string name)
        {
            Parent = parent;
            Name = name;
        }
        
        /// <summary>
        /// Copies name, value and version from another attribute but binds to the new parent.
        /// </summary>
        internal BaseAttribute(BaseElement parent, BaseAttribute attribute)
        {
            Parent = parent;
            Name = attribute.Name;
            Version = attribute.Version;
            m_Value = attribute.Value;
        }
        
        internal void SetRaw(string value)
        {
            Version++;

            m_Value = value;
        }

        /// <summary>
        /// Unlike SetRaw, this leaves Version unchanged.
        /// </summary>
        internal void UpdateValue(string value)
        {
            m_Value = value;
        }

        /// <summary>
        /// Removes the attribute and its custom value from the parent element.
        /// </summary>
        public void Remove()
        {
            // Clears the value without changing Version, then drops the parent's custom attribute
            // of the same name.
            m_Value = null;
            Parent.RemoveCustomAttribute(Name);
        }

        /// <summary>
        /// Tells the merge tool to resolve conflict.
        /// E.g: duplication of activity defined in the manifest and the included one.
        /// </summary>
        public void ResolveConflict()
        {
            // The key passed is the parent's ID and the attribute name joined by ':'.
            Parent.ResolveConflict($"{Parent.GetID()}:{Name}");
        }
    }
}
