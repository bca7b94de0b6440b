/*
 * Models the instrumentation element as one container of seven typed attributes: two booleans and
 * five strings. A new element gets factory-made attributes. A copy passes the source to the base
 * constructor, then builds a fresh container bound to the new element from the source's
 * attributes. Clone routes through that copy constructor, so code holding only a BaseElement
 * reference still gets an Instrumentation back.
 */
namespace Unity.Android.Gradle.Manifest
{
    public sealed class Instrumentation : BaseElement
    {
        public AttributesContainer Attributes { get; }

        public Instrumentation()
            : base("instrumentation")
        {
            Attributes = new AttributesContainer(this);
        }

        public Instrumentation(Instrumentation instrumentation) : base(instrumentation)
        {
            // The container is built only after the base constructor returns, so the new element
            // already exists as the parent every copied attribute is bound to.
            Attributes = new AttributesContainer(this, instrumentation.Attributes);
        }

        /// <summary>
        /// Overrides the base copy hook so that copying through a BaseElement reference produces an
        /// Instrumentation with its own attribute objects, not one that shares them with the
        /// source.
        /// </summary>
        override internal BaseElement Clone() { return new Instrumentation(this); }

        public sealed class AttributesContainer : BaseAttributesContainer
        {
            public AttributeBoolean FunctionalTest { get; }
            public AttributeBoolean HandleProfiling { get; }
            public AttributeString Icon { get; }
            public AttributeString Label { get; }
            public AttributeString Name { get; }
            public AttributeString TargetPackage { get; }
            public AttributeString TargetProcesses { get; }

            internal AttributesContainer(BaseElement parent) : base(parent)
            {
                // Each attribute comes from AttributeFactory and passes through the parent's
                // AddDefaultAttribute, and the object that call returns is kept in the typed
                // property.
                FunctionalTest = parent.AddDefaultAttribute<AttributeBoolean>(AttributeFactory.CreateFunctionalTest(parent));
                HandleProfiling = parent.AddDefaultAttribute<AttributeBoolean>(AttributeFactory.CreateHandleProfiling(parent));
                Icon = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateIcon(parent));
                Label = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateLabel(parent));
                Name = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateName(parent));
                TargetPackage = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateTargetPackage(parent));
                TargetProcesses = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateTargetProcesses(parent));
            }

            internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
            {
                // Creates new attribute objects from the source's attributes and binds them to the
                // new parent instead of reusing the source's objects. This list must name the same
                // seven attributes as the constructor above, because a get-only property that is
                // never assigned stays null in every copy.
                FunctionalTest = parent.AddDefaultAttribute<AttributeBoolean>(new AttributeBoolean(parent, container.FunctionalTest));
                HandleProfiling = parent.AddDefaultAttribute<AttributeBoolean>(new AttributeBoolean(parent, container.HandleProfiling));
                Icon = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Icon));
                Label = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Label));
                Name = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Name));
                TargetPackage = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.TargetPackage));
                TargetProcesses = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.TargetProcesses));
            }
        }
    }
}
