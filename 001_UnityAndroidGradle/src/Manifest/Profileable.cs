/*
 * Models a profileable element with two boolean attributes, shell and enabled. A new element takes
 * factory defaults. A copy rebuilds both attributes from the source's, bound to the new element.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class Profileable : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public Profileable()
            : base("profileable")
        {
            Attributes = new AttributesContainer(this);
        }

        public Profileable(Profileable profileable) : base(profileable)
        {
            Attributes = new AttributesContainer(this, profileable.Attributes);
        }

        override internal BaseElement Clone() { return new Profileable(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeBoolean Shell { get; }
            public AttributeBoolean Enabled { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                // Both flags pass through the parent's AddDefaultAttribute, and their starting
                // values come from AttributeFactory.
                Shell = parent.AddDefaultAttribute<AttributeBoolean>(AttributeFactory.CreateShell(parent));
                Enabled = parent.AddDefaultAttribute<AttributeBoolean>(AttributeFactory.CreateEnabled(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // Each copied flag is a new AttributeBoolean built from the source's, so changing
                // it on the copy does not touch the original's attribute object.
                Shell = parent.AddDefaultAttribute<AttributeBoolean>(new AttributeBoolean(parent, container.Shell));
                Enabled = parent.AddDefaultAttribute<AttributeBoolean>(new AttributeBoolean(parent, container.Enabled));
            }
        }
    }
}
