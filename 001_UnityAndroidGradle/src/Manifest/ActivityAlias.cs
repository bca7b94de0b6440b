/*
 * Models an activity-alias entry: seven typed attributes plus intent-filter and metadata lists,
 * built in the same way as an activity but without a layout child or metadata helpers. The default
 * constructor adds both lists and then creates the attributes from AttributeFactory. The copy
 * constructor clones both lists and rebuilds each attribute from the source, parented to the new
 * element, and Clone reaches it as well.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class ActivityAlias : BaseElement
    {
        /// <summary>
        /// Each property stores what the element's AddDefaultAttribute returns. Both constructors
        /// must assign every property, or it stays null.
        /// </summary>
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeBoolean Enabled       { get; }
            public AttributeBoolean Exported      { get; }
            public AttributeString  Icon          { get; }
            public AttributeString  Label         { get; }
            public AttributeString  Name          { get; }
            public AttributeString  Permission    { get; }
            public AttributeString  TargetActivity{ get; }

            internal AttributesContainer(BaseElement parent): base(parent)
            {
                Enabled        = parent.AddDefaultAttribute(AttributeFactory.CreateEnabled(parent));
                Exported       = parent.AddDefaultAttribute(AttributeFactory.CreateExported(parent));
                Icon           = parent.AddDefaultAttribute(AttributeFactory.CreateIcon(parent));
                Label          = parent.AddDefaultAttribute(AttributeFactory.CreateLabel(parent));
                Name           = parent.AddDefaultAttribute(AttributeFactory.CreateName(parent));
                Permission     = parent.AddDefaultAttribute(AttributeFactory.CreatePermission(parent));
                // TargetActivity is the one attribute here that the Activity container does not
                // have.
                TargetActivity = parent.AddDefaultAttribute(AttributeFactory.CreateTargetActivity(parent));
            }

            /// <summary>
            /// Copying constructor: each attribute is a new instance of the same type, built from
            /// the source container's attribute and parented to the new element.
            /// </summary>
            internal AttributesContainer(BaseElement parent, AttributesContainer container): base(parent, container)
            {
                Enabled        = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Enabled));
                Exported       = parent.AddDefaultAttribute(new AttributeBoolean(parent, container.Exported));
                Icon           = parent.AddDefaultAttribute(new AttributeString (parent, container.Icon));
                Label          = parent.AddDefaultAttribute(new AttributeString (parent, container.Label));
                Name           = parent.AddDefaultAttribute(new AttributeString (parent, container.Name));
                Permission     = parent.AddDefaultAttribute(new AttributeString (parent, container.Permission));
                TargetActivity = parent.AddDefaultAttribute(new AttributeString (parent, container.TargetActivity));
            }
        }

        public  AttributesContainer        Attributes       { get; }
        public  ElementsList<IntentFilter> IntentFilterList { get; internal set; }
        public  ElementsList<MetaData>     MetaDataList     { get; internal set; }

        /// <summary>
        /// Tag name "activity-alias". The lists are added before the attributes, and the copy
        /// constructor keeps the same order.
        /// </summary>
        public ActivityAlias(): base("activity-alias")
        {
            IntentFilterList = this.AddElementsList(new ElementsList<IntentFilter>(this));
            MetaDataList     = this.AddElementsList(new ElementsList<MetaData>(this));
            Attributes       = new AttributesContainer(this);
        }

        public ActivityAlias(ActivityAlias activityAlias): base(activityAlias)
        {
            IntentFilterList = this.CloneElementsList(activityAlias.IntentFilterList);
            MetaDataList     = this.CloneElementsList(activityAlias.MetaDataList);
            Attributes       = new AttributesContainer(this, activityAlias.Attributes);
        }

        internal override BaseElement Clone()
        {
            return new ActivityAlias(this);
        }
    }
}
