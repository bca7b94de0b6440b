/*
 * Models a supports-screens element with six boolean screen-class flags, three integer width
 * limits and no child lists. The parameterless constructor creates each attribute through
 * AttributeFactory. The copy constructor makes new attributes seeded from a source container and
 * owned by the new element. Clone routes to the copy constructor.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class SupportsScreens : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public SupportsScreens() : base("supports-screens")
        {
            Attributes = new AttributesContainer(this);
        }

        /// <summary>
        /// The attribute container is rebuilt with this new element as parent; there are no lists
        /// to copy.
        /// </summary>
        public SupportsScreens(SupportsScreens supportsScreens) : base(supportsScreens)
        {
            Attributes = new AttributesContainer(this, supportsScreens.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new SupportsScreens(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            /// <summary>
            /// Six booleans come first, then three integers. A new attribute has to be added to
            /// both constructors below, with the same wrapper type as its property.
            /// </summary>
            public AttributeBoolean Resizeable { get; }
            public AttributeBoolean SmallScreens { get; }
            public AttributeBoolean NormalScreens { get; }
            public AttributeBoolean LargeScreens { get; }
            public AttributeBoolean XlargeScreens { get; }
            public AttributeBoolean AnyDensity { get; }
            /// <summary>
            /// The three width limits are AttributeInteger, and nothing in this class checks their
            /// values or how they relate to each other.
            /// </summary>
            public AttributeInteger RequiresSmallestWidthDp { get; }
            public AttributeInteger CompatibleWidthLimitDp { get; }
            public AttributeInteger LargestWidthLimitDp { get; }

            /// <summary>
            /// Factory path: AttributeFactory builds each attribute for parent, and
            /// AddDefaultAttribute returns it typed for the property. An attribute left out here
            /// stays null.
            /// </summary>
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Resizeable = parent.AddDefaultAttribute(AttributeFactory.CreateResizeable(parent));
                SmallScreens = parent.AddDefaultAttribute(AttributeFactory.CreateSmallScreens(parent));
                NormalScreens = parent.AddDefaultAttribute(AttributeFactory.CreateNormalScreens(parent));
                LargeScreens = parent.AddDefaultAttribute(AttributeFactory.CreateLargeScreens(parent));
                XlargeScreens = parent.AddDefaultAttribute(AttributeFactory.CreateXlargeScreens(parent));
                AnyDensity = parent.AddDefaultAttribute(AttributeFactory.CreateAnyDensity(parent));
                RequiresSmallestWidthDp = parent.AddDefaultAttribute(AttributeFactory.CreateRequiresSmallestWidthDp(parent));
                CompatibleWidthLimitDp = parent.AddDefaultAttribute(AttributeFactory.CreateCompatibleWidthLimitDp(parent));
                LargestWidthLimitDp = parent.AddDefaultAttribute(AttributeFactory.CreateLargestWidthLimitDp(parent));
            }

            /// <summary>
            /// Copy path: each attribute is a new object built from the same-named one in container
            /// and owned by parent, so the copy and the source hold separate attribute objects.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                Resizeable = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Resizeable));
                SmallScreens = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.SmallScreens));
                NormalScreens = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.NormalScreens));
                LargeScreens = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.LargeScreens));
                XlargeScreens = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.XlargeScreens));
                AnyDensity = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.AnyDensity));
                RequiresSmallestWidthDp = parent.AddDefaultAttribute(new AttributeInteger(parent, container.RequiresSmallestWidthDp));
                CompatibleWidthLimitDp = parent.AddDefaultAttribute(new AttributeInteger(parent, container.CompatibleWidthLimitDp));
                LargestWidthLimitDp = parent.AddDefaultAttribute(new AttributeInteger(parent, container.LargestWidthLimitDp));
            }
        }
    }
}
