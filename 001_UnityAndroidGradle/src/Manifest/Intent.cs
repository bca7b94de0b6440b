/*
 * Models an intent element that holds a single Action child, a list of Data children and an
 * attribute container with no attributes of its own. A new intent starts with an empty data list
 * and a fresh Action. The copy constructor clones the list and the Action from the source.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class Intent : BaseElement
    {
        public AttributesContainer Attributes { get; }
        public ElementsList<Data> DataList { get; internal set; }
        Action m_Action;

        public Action Action
        {
            get { return m_Action; }
            internal set
            {
                // Assignment goes through SetDefaultElement with the backing field passed by
                // reference. Because the setter is internal, outside code can read the Action but
                // cannot replace it.
                SetDefaultElement(ref m_Action, value);
            }
        }

        public Intent()
            : base("intent")
        {
            Attributes = new AttributesContainer(this);
            DataList = AddElementsList<Data>(new ElementsList<Data>(this));
            Action = new Action();
        }

        public Intent(Intent intent) : base(intent)
        {
            Attributes = new AttributesContainer(this, intent.Attributes);
            DataList = CloneElementsList<Data>(intent.DataList);
            Action = ManifestUtils.CloneElement<Action>(intent.Action);
        }

        override internal BaseElement Clone() { return new Intent(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            internal AttributesContainer(BaseElement parent) : base(parent) { }
            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container) { }
        }
    }
}
