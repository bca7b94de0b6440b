/*
 * Models the compatible-screens element, which has no typed attributes of its own and one child
 * list of Screen elements. That list is registered with the base, so IsIncluded and child
 * enumeration see it. The copy constructor clones the list against the new instance.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class CompatibleScreens : BaseElement
    {
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            internal AttributesContainer(BaseElement parent)
                : base(parent)
            {
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container)
                : base(parent, container)
            {
            }
        }
        public CompatibleScreens()
            : base("compatible-screens")
        {
            Attributes = new AttributesContainer(this);
            ScreenList = AddElementsList(new ElementsList<Screen>(this));
        }

        public CompatibleScreens(CompatibleScreens compatibleScreens)
            : base(compatibleScreens)
        {
            Attributes = new AttributesContainer(this, compatibleScreens.Attributes);
            // CloneElementsList both builds the copy and registers it, so the clone's screens are
            // seen by IsIncluded just as in a fresh element.
            ScreenList = CloneElementsList(compatibleScreens.ScreenList);
        }

        internal override BaseElement Clone()
        {
            return new CompatibleScreens(this);
        }

        public ElementsList<Screen> ScreenList { get; internal set; }

        public AttributesContainer Attributes { get; }
    }
}
