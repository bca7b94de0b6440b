/*
 * Models a queries element that holds three child lists, of packages, intents and providers, plus
 * an attribute container with no attributes of its own. The copy constructor rebuilds the
 * container against the new element and builds each list from the source's through
 * CloneElementsList; Clone routes to it.
 */
using System.Xml.Linq;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class Queries : BaseElement
    {
        public AttributesContainer Attributes { get; }
        public ElementsList<Package> PackageList { get; internal set; }
        public ElementsList<Intent> IntentList { get; internal set; }
        public ElementsList<Provider> ProviderList { get; internal set; }

        public Queries() : base("queries")
        {
            Attributes = new AttributesContainer(this);
            PackageList = AddElementsList(new ElementsList<Package>(this));
            IntentList = AddElementsList(new ElementsList<Intent>(this));
            ProviderList = AddElementsList(new ElementsList<Provider>(this));
        }

        public Queries(Queries queries) : base(queries)
        {
            Attributes = new AttributesContainer(this, queries.Attributes);
            PackageList = CloneElementsList(queries.PackageList);
            IntentList = CloneElementsList(queries.IntentList);
            ProviderList = CloneElementsList(queries.ProviderList);
        }

        internal override BaseElement Clone()
        {
            return new Queries(this);
        }

        /// <summary>
        /// Declares no attributes. Both constructors only pass parent, and on copy the source
        /// container, to the base, so Queries still exposes an Attributes property like the other
        /// elements.
        /// </summary>
        public sealed class AttributesContainer : BaseAttributesContainer
        {
            internal AttributesContainer(BaseElement parent) : base(parent)
            {
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
            }
        }
    }
}
