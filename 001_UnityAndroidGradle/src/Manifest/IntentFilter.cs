/*
 * Models an intent filter with three child lists (categories, actions and data) plus icon, label
 * and priority attributes. A new filter starts with empty lists and factory-made attributes. The
 * copy constructor clones each list from the source and rebuilds the attributes as new objects
 * bound to the copy.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class IntentFilter : BaseElement
    {
        public AttributesContainer Attributes { get; }
        public ElementsList<Category> CategoryList { get; internal set; }
        public ElementsList<Action> ActionList { get; internal set; }
        public ElementsList<Data> DataList { get; internal set; }

        public IntentFilter()
            : base("intent-filter")
        {
            // The three lists are created before the attribute container, and the copy constructor
            // follows the same order.
            CategoryList = AddElementsList<Category>(new ElementsList<Category>(this));
            ActionList = AddElementsList<Action>(new ElementsList<Action>(this));
            DataList = AddElementsList<Data>(new ElementsList<Data>(this));

            Attributes = new AttributesContainer(this);
        }

        public IntentFilter(IntentFilter intentFilter) : base(intentFilter)
        {
            CategoryList = CloneElementsList<Category>(intentFilter.CategoryList);
            ActionList = CloneElementsList<Action>(intentFilter.ActionList);
            DataList = CloneElementsList<Data>(intentFilter.DataList);
            Attributes = new AttributesContainer(this, intentFilter.Attributes);
        }

        override internal BaseElement Clone() { return new IntentFilter(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeString Icon { get; }
            public AttributeString Label { get; }
            public AttributeInteger Priority { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                Icon = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateIcon(parent));
                Label = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateLabel(parent));
                // Priority is the only integer attribute on a filter, and its starting value comes
                // from AttributeFactory.CreatePriority.
                Priority = parent.AddDefaultAttribute<AttributeInteger>(AttributeFactory.CreatePriority(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // Each attribute is built from the matching source attribute but bound to the new
                // parent. Keep this list in step with the constructor above, or the copy is left
                // with a null property.
                Icon = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Icon));
                Label = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Label));
                Priority = parent.AddDefaultAttribute<AttributeInteger>(new AttributeInteger(parent, container.Priority));
            }
        }
    }
}
