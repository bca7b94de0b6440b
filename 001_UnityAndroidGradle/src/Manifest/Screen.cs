/*
 * Models a screen element with two enum-valued string attributes, size and density, and no child
 * lists. The copy constructor rebuilds both attributes from a source element with the new element
 * as parent, and Clone calls it.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class Screen : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public Screen() : base("screen")
        {
            Attributes = new AttributesContainer(this);
        }

        public Screen(Screen screen) : base(screen)
        {
            Attributes = new AttributesContainer(this, screen.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new Screen(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            /// <summary>
            /// Both properties are AttributeEnumString over their own enum types, so the copy
            /// constructor must build the same generic type for each.
            /// </summary>
            public AttributeEnumString<ScreenSize> ScreenSize { get; }
            public AttributeEnumString<ScreenDensity> ScreenDensity { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                ScreenSize = parent.AddDefaultAttribute(AttributeFactory.CreateScreenSize(parent));
                ScreenDensity = parent.AddDefaultAttribute(AttributeFactory.CreateScreenDensity(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                ScreenSize = parent.AddDefaultAttribute(new AttributeEnumString<ScreenSize>(parent, container.ScreenSize));
                ScreenDensity = parent.AddDefaultAttribute(new AttributeEnumString<ScreenDensity>(parent, container.ScreenDensity));
            }
        }
    }
}
