/*
 * Base node of the element tree, holding an ID, an optional raw string value, a version counter, a
 * parent link and a list of sibling IDs this element depends on. IDs come from a static counter at
 * creation and are kept by the copy constructor, so a cloned tree can be paired with its source by
 * ID. SetRaw, Clear and adding a dependency all raise the version, which merging compares to spot
 * touched elements. A cached parent remembers the last non-null parent, so a detached subtree can
 * be detected and conflict resolution can still climb upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle
{
    public abstract class BaseElement : ICloneable
    {
        /// <summary>
        /// Shared by all trees; it is pre-incremented, so the first ID is 1, and
        /// ResetElementCounter restarts the sequence.
        /// </summary>
        private static uint s_ElementIdCounter;
        private protected List<uint> m_ElementDependenciesIDs;
        /// <summary>
        /// The last non-null parent. It stays set when Parent becomes null, which is how a detached
        /// element is recognised.
        /// </summary>
        private BaseBlock m_CachedParent;
        private BaseBlock m_Parent;
        private readonly uint m_ID;
        private protected bool m_UserModified;
        /// <summary>
        /// Merging compares versions between two elements rather than reading absolute values.
        /// </summary>
        private protected int m_Version;
        public IReadOnlyList<uint> GetElementDependenciesIDs() => m_ElementDependenciesIDs;
        public abstract string GetUniqueName();
        internal BaseBlock Parent
        {
            get => m_Parent;
            // Validation runs before either field changes, and assigning null leaves
            // m_CachedParent pointing at the old parent.
            set
            {
                if(value != null)
                {
                    GradleUtils.ValidateRelationship(this, value);
                    m_CachedParent = value;
                }
                m_Parent = value;
            }
        }
        internal string RawValue { get; set; }
        public uint GetID()
        {
            return m_ID;
        }
        internal int GetVersion()
        {
            return m_Version;
        }

        public void ResolveConflict()
        {
            ResolveConflict(m_ID);
        }

        /// <summary>
        /// Forwards through the cached parent, so the call climbs until an override, such as the
        /// file root's, records the ID, even after this element was detached.
        /// </summary>
        private protected virtual void ResolveConflict(uint elementId)
        {
            m_CachedParent.ResolveConflict(elementId);
        }

        private protected BaseElement()
        {
            m_ElementDependenciesIDs = new List<uint>();
            m_ID = ++s_ElementIdCounter;
        }

        /// <summary>
        /// A copy keeps the same ID and version and gets its own list of dependency IDs. The merger
        /// can therefore pair copy and original by ID, and changing one list leaves the other
        /// alone.
        /// </summary>
        private protected BaseElement(BaseElement element)
        {
            RawValue = element.RawValue;
            m_Version = element.m_Version;
            m_ID = element.m_ID;
            m_ElementDependenciesIDs = new List<uint>(element.m_ElementDependenciesIDs);
        }
        
        internal abstract BaseElement Clone();

        /// <summary>
        /// Checks run in this order: both elements non-empty, both in a tree, same parent. The
        /// version rises even when the ID is already listed; duplicates are then skipped, and
        /// CheckDependenciesLoop runs before the ID is stored.
        /// </summary>
        public void AddElementDependency(BaseElement element)
        {
            if (element.IsEmpty())
                throw new ArgumentException($"The element \"{element.GetType().Name}\" with ID \"{element.GetID()}\" is empty and will not be included. " +
                                            "You cannot assign an empty element as a dependency.");
            if (IsEmpty())
                throw new ArgumentException($"The element \"{GetType().Name}\" with ID \"{GetID()}\" is empty and will not be included. " +
                                            "You cannot assign a dependency to an empty element.");
            if (element.Parent == null)
                throw new ArgumentException($"Dependency element of type \"{element.GetType().Name}\" with ID \"{element.GetID()}\" is not assigned to any element tree. " +
                                            "Assign this element as a child of a parent of the depending element.");   
            if (m_Parent == null)
                throw new ArgumentException($"Dependency element of type \"{GetType().Name}\" with ID \"{GetID()}\" has a different parent. " +
                                            "Only elements that have the same parent can depend on each other.");   
            if(m_Parent != element.Parent)
                throw new ArgumentException($"Dependency element of type \"{element.GetType().Name}\" with ID \"{element.GetID()}\" has a different parent. " +
                                            $"Only elements that have the same parent can depend on each other (parent element ID \"{m_Parent.GetID()}\").");
            m_Version++;
            if(m_ElementDependenciesIDs.Contains(element.GetID()))
                return;
            GradleUtils.CheckDependenciesLoop(this, element);
            m_ElementDependenciesIDs.Add(element.GetID());
        }

        public void AddElementDependency(uint elementId)
        {
            if (m_Parent == null)
                throw new ArgumentException($"The element \"{GetType().Name}\" with ID \"{GetID()}\" is not assigned to any element tree. " +
                                            "Assign this element as a child to another element in a gradle root element tree.");   
            // Searches only the parent's elements, so a dependency must be a sibling; the element
            // overload then repeats all checks.
            var element = m_Parent.AllElements().FirstOrDefault(el => el.GetID() == elementId);
            if (element == null)
                throw new ArgumentException($"Dependency element with ID \"{elementId}\" has a different parent or does not exist. " +
                                            $"Only elements that have the same parent can depend on each other (parent element ID \"{m_Parent.GetID()}\").");
            AddElementDependency(element);
        }
        public void AddElementDependencies(IEnumerable<uint> elements)
        {
            foreach (var element in elements)
            {
                AddElementDependency(element);
            }
        }

        /// <summary>
        /// Removes one occurrence. Neither this method nor RemoveElementDependencyById changes
        /// m_Version.
        /// </summary>
        public void RemoveElementDependency(BaseElement element)
        {
            m_ElementDependenciesIDs.Remove(element.GetID());
        }
        public void RemoveAllElementDependencies()
        {
            m_ElementDependenciesIDs.Clear();
        }

        public void RemoveElementDependencyById(uint id)
        {
            m_ElementDependenciesIDs.RemoveAll(d => d == id);
        }

        /// <summary>
        /// A detached ancestor blocks the call first. A raw ancestor then blocks it, unless this
        /// element already has a raw value of its own. Clear drops the dependencies and old value
        /// and bumps the version, so SetRaw raises the version at least twice, for example from 4
        /// to 6.
        /// </summary>
        public virtual void SetRaw(string rawString)
        {
            if (ParentRemoved())
            {
                var parentBlock = GetTopLevelCachedParent();
                throw new InvalidOperationException($"Trying to set value for element ({GetUniqueName()}) when one of the parents ({parentBlock.GetUniqueName()}) was " +
                    $"removed from the file. Either add parent element ({parentBlock.GetUniqueName()}) element to another included element as a child or reset it" +
                    " by using Clear() method.");
            }
            
            if (RawValue == null && IsParentRaw())
            {
                var parentRawElement = GetTopLevelRawElement();
                throw new InvalidOperationException($"Parent {parentRawElement.GetUniqueName()} has a raw string value. Unable to set a raw string for" +
                    $" element ({GetUniqueName()}) when one of the parents already has a raw string value. Use Clear() method on the parent " +
                    $"({parentRawElement.GetUniqueName()}) to clear the property and then set the raw string.");
            }
            
            Clear();
            m_Version++;
            RawValue = rawString;
        }

        public virtual string GetRaw()
        {
            return RawValue;
        }

        public override string ToString()
        {
            return RawValue;
        }

        /// <summary>
        /// Inside a tree, the parent removes this element by ID; a root or detached element is
        /// cleared instead. Returns itself so calls can be chained.
        /// </summary>
        public virtual BaseElement Remove()
        {
            if(Parent != null)
                Parent.RemoveElement(GetID());
            else
                Clear();
            
            return this;
        }

        public virtual void Clear()
        {
            m_Version++;
            m_ElementDependenciesIDs.Clear();
            RawValue = null;
            m_UserModified = false;
            // Clearing a detached element sets this to null, so its descendants are no longer
            // blocked by ParentRemoved.
            m_CachedParent = m_Parent;
        }

        /// <summary>
        /// Only a null raw value counts as empty here; an empty string does not.
        /// </summary>
        internal virtual bool IsEmpty()
        {
            return GetRaw() == null;
        }

        internal bool UserModified()
        {
            return m_UserModified;
        }

        private protected bool IsParentRaw()
        {
            var parent = m_Parent;
            while (parent != null)
            {
                if (parent.RawValue != null)
                    return true;
                parent = parent.m_Parent;
            }
            return false;
        }

        /// <summary>
        /// Walks the ancestors, not this element, and returns true at the first one that has no
        /// parent now but had one before. With root R &gt; A &gt; B and A detached, B finds A and
        /// gets true, while R never had a parent and does not count.
        /// </summary>
        private protected bool ParentRemoved()
        {
            var parent = m_Parent;
            while (parent != null)
            {
                if (parent.m_Parent == null && parent.m_CachedParent != null)
                    return true;
                parent = parent.m_Parent;
            }
            return false;
        }
        /// <summary>
        /// Starts at this element and returns the former parent of the first detached element on
        /// the way up, or null if there is none.
        /// </summary>
        private protected BaseElement GetTopLevelCachedParent()
        {
            var parent = this;
            while (parent != null)
            {
                if (parent.m_Parent == null && parent.m_CachedParent != null)
                    return parent.m_CachedParent;
                parent = parent.m_Parent;
            }
            return null;
        }
        /// <summary>
        /// Returns the nearest ancestor that holds a raw value, or null when none does.
        /// </summary>
        private protected BaseElement GetTopLevelRawElement()
        {
            var parent = this;
            while (parent.m_Parent != null)
            {
                if (parent.m_Parent.RawValue != null)
                    return parent.m_Parent;
                parent = parent.m_Parent;
            }
            return parent.IsParentRaw() ? parent : null;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
        /// <summary>
        /// The next element created gets ID 1 again, even if existing elements already use low IDs.
        /// </summary>
        internal static void ResetElementCounter()
        {
            s_ElementIdCounter = 0;
        }
    }
}
