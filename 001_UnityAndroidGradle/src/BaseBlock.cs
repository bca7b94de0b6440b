/*
 * A named block of a build script: a list of default children that the block class creates once
 * (InitDefaultElement, CloneDefaultElement in copy constructors) and a list of custom children
 * added later (AddElement, AddIfDoesntExist). A block either holds a raw string or renders its
 * non-empty children in dependency order; a block without a name, such as a whole file, renders
 * its body alone. Removing a default child empties it, removing a custom child detaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle
{
    public abstract class BaseBlock : BaseElement
    {
        const int k_Indentation = 4;
        readonly string m_Name;
        readonly List<BaseElement> m_DefaultElements = new List<BaseElement>();
        readonly List<BaseElement> m_Elements = new List<BaseElement>();

        /// <summary>
        /// Children created by the block class itself, in creation order.
        /// </summary>
        internal IReadOnlyList<BaseElement> DefaultElements => m_DefaultElements;

        /// <summary>
        /// Children added to the block after it was created, in the order they were added.
        /// </summary>
        internal IReadOnlyList<BaseElement> Elements => m_Elements;

        private protected BaseBlock() {}

        private protected BaseBlock(string blockName)
        {
            m_Name = blockName;
        }

        /// <summary>
        /// Copies the name and clones the custom children; default children are cloned by the
        /// derived copy constructor through CloneDefaultElement.
        /// </summary>
        private protected BaseBlock(BaseBlock block) : base(block)
        {
            m_Name = block.m_Name;
            foreach (var element in GradleUtils.CloneCustomElementsList(block.m_Elements))
            {
                element.Parent = this;
                m_Elements.Add(element);
            }
        }

        public string GetName() => m_Name;

        public override string GetUniqueName()
        {
            return $"{GetName()}({GetID()})";
        }

        /// <summary>
        /// Custom children of this block.
        /// </summary>
        public IReadOnlyList<BaseElement> GetElements() => m_Elements;

        /// <summary>
        /// Default children first, then custom children.
        /// </summary>
        internal IEnumerable<BaseElement> AllElements() => m_DefaultElements.Concat(m_Elements);

        internal IEnumerable<BaseElement> AllNonEmptyElements() => AllElements().Where(e => !e.IsEmpty());

        private protected T InitDefaultElement<T>(T element) where T : BaseElement
        {
            element.Parent = this;
            m_DefaultElements.Add(element);
            return element;
        }

        private protected T CloneDefaultElement<T>(T element) where T : BaseElement
        {
            return InitDefaultElement((T)element.Clone());
        }

        /// <summary>
        /// A default child is handed out only while it still belongs to this block.
        /// </summary>
        private protected T GetElementWithValidation<T>(T element) where T : BaseElement
        {
            if (element.Parent != this)
                throw new InvalidOperationException($"Element ({element.GetUniqueName()}) does not belong to {GetUniqueName()}.");
            return element;
        }

        public T AddElement<T>(T element) where T : BaseElement
        {
            element.Parent = this;
            m_Elements.Add(element);
            m_Version++;
            return element;
        }

        /// <summary>
        /// Returns the custom child of the same type that has the same name (blocks) or the same
        /// text (other elements), or adds the given element and returns it.
        /// </summary>
        public T AddIfDoesntExist<T>(T element) where T : BaseElement
        {
            var existing = m_Elements.OfType<T>().FirstOrDefault(e => e.GetType() == element.GetType() &&
                (e is BaseBlock block ? block.GetName() == ((BaseBlock)(BaseElement)element).GetName() : e.GetRaw() == element.GetRaw()));
            return existing ?? AddElement(element);
        }

        /// <summary>
        /// A custom child is taken out of the block; a default child stays and is cleared.
        /// </summary>
        internal void RemoveElement(uint id)
        {
            var element = m_Elements.FirstOrDefault(e => e.GetID() == id);
            if (element != null)
            {
                m_Elements.Remove(element);
                element.Parent = null;
                m_Version++;
                return;
            }
            m_DefaultElements.FirstOrDefault(e => e.GetID() == id)?.Clear();
        }

        internal BaseElement GetElement(uint id, bool includeDefaultElements)
        {
            var elements = includeDefaultElements ? AllElements() : m_Elements;
            return elements.FirstOrDefault(e => e.GetID() == id);
        }

        internal BaseElement GetDefaultProperty(string name)
        {
            return m_DefaultElements.FirstOrDefault(e => e is BaseProperty property && property.GetName() == name);
        }

        internal BaseBlock GetDefaultBlock(string name)
        {
            return m_DefaultElements.OfType<BaseBlock>().FirstOrDefault(b => b.GetName() == name);
        }

        internal BaseBlock GetDefaultBlockByType(string typeFullName)
        {
            return m_DefaultElements.OfType<BaseBlock>().FirstOrDefault(b => b.GetType().FullName == typeFullName);
        }

        /// <summary>
        /// Lets a block claim a parsed line as an element of its own kind; null leaves it to the
        /// parser.
        /// </summary>
        internal virtual BaseElement SetCustomElementIfSupported(string content) => null;

        /// <summary>
        /// Lets a block create a named child block for a parsed block header; null leaves it to the
        /// parser.
        /// </summary>
        internal virtual BaseBlock AddCustomBlockIfSupported(string name) => null;

        /// <summary>
        /// Lets a block create a property for a parsed name and value; null leaves it to the parser.
        /// </summary>
        internal virtual BaseProperty SetCustomPropertyIfSupported(string name, string value) => null;

        /// <summary>
        /// C# text of the call that adds the element to this block, or null for the generic form.
        /// </summary>
        internal virtual string GetCustomElementAdder(BaseElement addedElement) => null;

        /// <summary>
        /// C# text of the call that finds the element in this block, or null for the generic form.
        /// </summary>
        internal virtual string GetCustomElementGetter(BaseElement element) => null;

        public override string GetRaw()
        {
            return RawValue ?? GradleUtils.GenerateRawValue(this);
        }

        public override string ToString()
        {
            return GradleUtils.SerializeBlock(this, k_Indentation);
        }

        public override void Clear()
        {
            foreach (var element in m_DefaultElements)
                element.Clear();
            foreach (var element in m_Elements)
                element.Parent = null;
            m_Elements.Clear();
            base.Clear();
        }
    }
}
