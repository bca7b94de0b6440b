/*
 * Provides the shared node behaviour for manifest elements: a name, a numeric ID drawn from one
 * static counter, default attributes and element lists registered by derived types, plus free-form
 * custom attributes and custom child elements. IsIncluded decides recursively whether a node must
 * be written, from AlwaysInclude, custom content, set default attributes and included children.
 * Derived types call AddElementsList, AddDefaultAttribute and SetDefaultElement while
 * constructing, and their copy constructors must rebuild these because the base copy constructor
 * leaves default attributes and default elements empty. Remove clears a node's attributes and
 * included children, then drops the node from its parent list unless it is a default child.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

namespace Unity.Android.Gradle.Manifest
{
    public class BaseElement : ICloneable
    {
        /// <summary>
        /// Shared by every element and pre-incremented, so the first element gets ID 1; after
        /// ResetElementCounter the next ID is 1 again. Clones keep their source's ID, so a clone
        /// and its source share one.
        /// </summary>
        private static uint s_ElementIdCounter = 0;

        private readonly string m_Name;
        private readonly uint m_ID;
        private bool m_IsDefault;

        // Because it's possible for multiple ElementLists to reference the same BaseElement,
        // we need to individually cache the parent list if it's necessary to access.
        private IList m_ParentList = null;

        private protected BaseElement(string elementName)
        {
            m_Name = elementName;
            m_ID = ++s_ElementIdCounter;
            m_IsDefault = false;

            DefaultElements = new ElementsList<BaseElement>(this);
            CustomElements = new ElementsList<BaseElement>(this);

            AlwaysInclude = true;
        }

        /// <summary>
        /// The ID is copied from the source, not drawn from the counter. Default attributes and
        /// default elements start empty because derived copy constructors re-add them.
        /// </summary>
        private protected BaseElement(BaseElement element)
        {
            CustomAttributes = ManifestUtils.CloneDictionary(this, element.CustomAttributes);
            DefaultAttributes = new Dictionary<string, BaseAttribute>();
            m_Name = element.GetName();
            m_ID = element.GetID();
            m_IsDefault = element.m_IsDefault;
            CustomElements = new ElementsList<BaseElement>(element.CustomElements, this);
            DefaultElements = new ElementsList<BaseElement>(this);

            AlwaysInclude = element.AlwaysInclude;
        }

        /// <summary>
        /// Default children never record a parent list, which is why Remove skips the parent-list
        /// step for them.
        /// </summary>
        internal void SetParentList(IList list)
        {
            if (!m_IsDefault)
            {
                m_ParentList = list;
            }
        }

        public string GetName()
        {
            return m_Name;
        }

        public uint GetID()
        {
            return m_ID;
        }

        internal bool AlwaysInclude { get; set; }

        internal BaseElement Parent
        {
            get => m_Parent;
            // A null assignment clears Parent but keeps m_CachedParent, so ResolveConflict still
            // forwards to the last non-null parent after Remove.
            set
            {
                if (value != null)
                {
                    m_CachedParent = value;
                }
                m_Parent = value;
            }
        }

        BaseElement m_CachedParent = null;
        BaseElement m_Parent = null; // Different than parent list because its a direct BaseElement pointer
        
        internal IList ParentList => m_ParentList;
        
        public ElementsList<BaseElement> CustomElements { get; }

        internal readonly Dictionary<string, BaseAttribute> CustomAttributes = new Dictionary<string, BaseAttribute>();
        internal readonly Dictionary<string, BaseAttribute> DefaultAttributes = new Dictionary<string, BaseAttribute>();
        internal readonly ElementsList<BaseElement> DefaultElements;

        internal readonly List<IList> ElementLists = new List<IList>();

        internal bool IsIncluded
        {
            // Recurses through every child. Example: a default Profileable has AlwaysInclude
            // false; with no custom content, no included child and every default attribute Value
            // null this is false, and setting one attribute makes it true.
            get { return AlwaysInclude || CustomAttributes.Count > 0 || CustomElements.Count > 0 || AllIncludedElements().Any() || AllIncludedAttributes().Any(); }
        }

        IEnumerable<BaseElement> AllIncludedElements()
        {
            foreach (var elementList in ElementLists)
            {
                foreach (BaseElement element in elementList)
                {
                    if (element.IsIncluded) yield return element;
                }
            }
            foreach (var element in DefaultElements)
            {
                if (element.IsIncluded) yield return element;
            }
            // Custom elements come last when enumerated so that they are rendered last.
            foreach (var element in CustomElements)
            {
                if (element.IsIncluded) yield return element;
            }
        }

        IEnumerable<BaseAttribute> AllIncludedAttributes()
        {
            foreach (BaseAttribute attribute in DefaultAttributes.Values)
            {
                if (attribute.Value != null) yield return attribute;
            }
        }

        internal T AddDefaultAttribute<T>(T attribute) where T : BaseAttribute
        {
            // Dictionary.Add throws ArgumentException if an attribute of the same Name is already
            // registered, so an element has at most one default attribute per name.
            DefaultAttributes.Add(attribute.Name, attribute);
            return attribute;
        }

        private protected ElementsList<T> AddElementsList<T>(ElementsList<T> elementsList) where T : BaseElement
        {
            ElementLists.Add(elementsList.ToList());
            return elementsList;
        }

        private protected ElementsList<T> CloneElementsList<T>(ElementsList<T> elementsList) where T : BaseElement
        {
            var newElementList = new ElementsList<T>(elementsList, this);
            ElementLists.Add(newElementList.ToList());
            return newElementList;
        }

        /// <summary>
        /// Example: with existing A (ID 4) and new B, A is removed from DefaultElements by ID 4,
        /// then B is added, stored in the field and set not to always include. If both are the same
        /// element, only the default flag is set.
        /// </summary>
        internal void SetDefaultElement<T>(ref T existingElement, T newElement) where T : BaseElement
        {
            newElement.m_IsDefault = true;

            if (existingElement != null && existingElement != newElement)
                DefaultElements.RemoveElement(existingElement.GetID());
            if (existingElement == newElement)
                return;

            DefaultElements.AddElement(newElement);
            existingElement = newElement;
            existingElement.AlwaysInclude = false;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
        internal virtual BaseElement Clone() // virtual because we want a deep copy of all derived types, not only BaseElement
        {
            return new BaseElement(this);
        }

        public void ResolveConflict()
        {
            // Passes this element's ID as text, e.g. "12", to the internal overload. That overload
            // forwards it up through m_CachedParent unless a derived type overrides it.
            ResolveConflict(m_ID.ToString());
        }

        internal virtual void ResolveConflict(string elementId)
        {
            m_CachedParent.ResolveConflict(elementId);
        }

        internal IEnumerable<BaseAttribute> GetAttributes()
        {
            foreach (var attribute in DefaultAttributes.Values)
            {
                yield return attribute;
            }
            foreach (var attribute in CustomAttributes.Values)
            {
                yield return attribute;
            }
        }

        // Format: (name)(ID)
        public string GetUniqueName()
        {
            // Example: an application element with ID 3 yields application(3); a null or empty
            // name falls back to the runtime type name.
            return string.IsNullOrEmpty(GetName()) ? $"{GetType().Name}({GetID()})" : $"{GetName()}({GetID()})";
        }

        /// <summary>
        /// A custom attribute wins over a default one of the same name; the returned attribute may
        /// still have a null Value.
        /// </summary>
        public BaseAttribute GetCustomAttribute(string name)
        {
            if (CustomAttributes.ContainsKey(name))
                return CustomAttributes[name];
            if (DefaultAttributes.ContainsKey(name))
                return DefaultAttributes[name];
            return null;
        }

        public List<BaseAttribute> GetAllAttributes()
        {
            return GetAttributes().Where(attr => attr.Value != null).ToList();
        }

        public BaseAttribute SetCustomAttribute(string name, string value)
        {
            // Default attributes are searched first, so a name matching one updates it; only an
            // unknown name creates a custom entry. A null name matches nothing, and Dictionary.Add
            // then throws ArgumentNullException.
            var attribute = GetAttributes().FirstOrDefault(attr => attr.Name.Equals(name));

            if (attribute == null)
            {
                attribute = new AttributeString(this, name);
                CustomAttributes.Add(name, attribute);
            }

            attribute.SetRaw(value);
            return attribute;
        }

        public void RemoveCustomAttribute(string name)
        {
            // Touches only custom attributes: a default attribute of that name stays, and an
            // unknown name is ignored.
            CustomAttributes.Remove(name);
        }

        public BaseElement AddCustomElement(string elementName, Dictionary<string, string> attributes = null)
        {
            // A plain BaseElement whose constructor sets AlwaysInclude true, so it counts as
            // included even without attributes.
            var element = new BaseElement(elementName);
            if (attributes != null)
            {
                foreach (var attr in attributes)
                {
                    element.SetCustomAttribute(attr.Key, attr.Value);
                }
            }

            CustomElements.AddElement(element);

            return element;
        }

        /// <summary>
        /// Removes this element from the document and returns a reference to the element in case you want to re-add it at a later point in time.
        /// </summary>
        public BaseElement Remove()
        {
            foreach (var attribute in GetAttributes())
            {
                attribute.Remove();
            }

            // Children are gathered into a list first because removing each one changes the lists
            // being enumerated; only included children are visited.
            var otherElements = AllIncludedElements().ToList();
            foreach (var element in otherElements)
            {
                element.Remove();
            }

            // A default element stays in its parent's DefaultElements, so clearing this flag is
            // what lets it drop out of IsIncluded.
            AlwaysInclude = false;

            if (!m_IsDefault)
            {
                // For inherited BaseElement types, it's possible to have multiple element lists referencing the same parent BaseElement.
                // We must store the parentList in BaseElement so that we don't accidentally search for ourselves in the wrong parent list.
                m_ParentList.Remove(this);
                m_ParentList = null;
                Parent = null;
            }
            return this;
        }

        internal static void ResetElementCounter()
        {
            s_ElementIdCounter = 0;
        }
    }
}
