/*
 * Models a layout element. Its container holds four size attributes as AttributeUnit and one
 * gravity attribute that holds an array of Gravity enum values. Both constructors pass every
 * attribute through AddDefaultAttribute on this element. The copy constructor builds each one from
 * the matching attribute of the source.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class Layout : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public Layout()
            : base("layout")
        {
            Attributes = new AttributesContainer(this);
        }

        public Layout(Layout layout) : base(layout)
        {
            Attributes = new AttributesContainer(this, layout.Attributes);
        }

        override internal BaseElement Clone() { return new Layout(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeUnit DefaultHeight { get; }
            public AttributeUnit DefaultWidth { get; }
            /// <summary>
            /// In the type argument, Gravity names the enum type and not this property, because a
            /// type position only looks up types.
            /// </summary>
            public AttributeEnumArray<Gravity> Gravity { get; }
            public AttributeUnit MinHeight { get; }
            public AttributeUnit MinWidth { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                DefaultHeight = parent.AddDefaultAttribute<AttributeUnit>(AttributeFactory.CreateDefaultHeight(parent));
                DefaultWidth = parent.AddDefaultAttribute<AttributeUnit>(AttributeFactory.CreateDefaultWidth(parent));
                // Gravity is held as an enum array, so one attribute can carry several Gravity
                // values at once, unlike the AttributeUnit size attributes around it.
                Gravity = parent.AddDefaultAttribute<AttributeEnumArray<Gravity>>(AttributeFactory.CreateGravity(parent));
                MinHeight = parent.AddDefaultAttribute<AttributeUnit>(AttributeFactory.CreateMinHeight(parent));
                MinWidth = parent.AddDefaultAttribute<AttributeUnit>(AttributeFactory.CreateMinWidth(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // The copy creates new unit and enum-array attribute objects from the source's
                // attributes rather than sharing them. All five must appear here as above, or the
                // copy keeps a null property.
                DefaultHeight = parent.AddDefaultAttribute<AttributeUnit>(new AttributeUnit(parent, container.DefaultHeight));
                DefaultWidth = parent.AddDefaultAttribute<AttributeUnit>(new AttributeUnit(parent, container.DefaultWidth));
                Gravity = parent.AddDefaultAttribute<AttributeEnumArray<Gravity>>(new AttributeEnumArray<Gravity>(parent, container.Gravity));
                MinHeight = parent.AddDefaultAttribute<AttributeUnit>(new AttributeUnit(parent, container.MinHeight));
                MinWidth = parent.AddDefaultAttribute<AttributeUnit>(new AttributeUnit(parent, container.MinWidth));
            }
        }
    }
}
