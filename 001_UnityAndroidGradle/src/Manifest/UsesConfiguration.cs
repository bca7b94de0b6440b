/*
 * Models a uses-configuration element with five attributes: two booleans and three enum-valued
 * strings, for keyboard type, navigation and touch screen. It has no child lists. The copy
 * constructor rebuilds each attribute from a source element with the new one as parent, and Clone
 * calls it.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class UsesConfiguration : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public UsesConfiguration() : base("uses-configuration")
        {
            Attributes = new AttributesContainer(this);
        }

        public UsesConfiguration(UsesConfiguration usesConfiguration) : base(usesConfiguration)
        {
            Attributes = new AttributesContainer(this, usesConfiguration.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new UsesConfiguration(this);
        }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeBoolean ReqFiveWayNav { get; }
            public AttributeBoolean ReqHardKeyboard { get; }
            /// <summary>
            /// Each of the three enum-valued attributes is typed over its own enum. The copy
            /// constructor must use the same generic type, or the assignment to the property will
            /// not compile.
            /// </summary>
            public AttributeEnumString<ReqKeyboardType> ReqKeyboardType { get; }
            public AttributeEnumString<ReqNavigation> ReqNavigation { get; }
            public AttributeEnumString<ReqTouchScreen> ReqTouchScreen { get; }

            /// <summary>
            /// Factory path: AttributeFactory creates each attribute for parent, and
            /// AddDefaultAttribute returns it typed for its property.
            /// </summary>
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                ReqFiveWayNav = parent.AddDefaultAttribute(AttributeFactory.CreateReqFiveWayNav(parent));
                ReqHardKeyboard = parent.AddDefaultAttribute(AttributeFactory.CreateReqHardKeyboard(parent));
                ReqKeyboardType = parent.AddDefaultAttribute(AttributeFactory.CreateReqKeyboardType(parent));
                ReqNavigation = parent.AddDefaultAttribute(AttributeFactory.CreateReqNavigation(parent));
                ReqTouchScreen = parent.AddDefaultAttribute(AttributeFactory.CreateReqTouchScreen(parent));
            }

            /// <summary>
            /// Copy path: new attribute objects are seeded from container and owned by parent, so
            /// the copy holds its own attribute objects.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                ReqFiveWayNav = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.ReqFiveWayNav));
                ReqHardKeyboard = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.ReqHardKeyboard));
                ReqKeyboardType = parent.AddDefaultAttribute(new AttributeEnumString<ReqKeyboardType>(parent, container.ReqKeyboardType));
                ReqNavigation = parent.AddDefaultAttribute(new AttributeEnumString<ReqNavigation>(parent, container.ReqNavigation));
                ReqTouchScreen = parent.AddDefaultAttribute(new AttributeEnumString<ReqTouchScreen>(parent, container.ReqTouchScreen));
            }
        }
    }
}
