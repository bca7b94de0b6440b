/*
 * Gives a derived element five tools attributes: node, remove, replace, selector and strict. Each
 * one is built for the parent and registered on it through AddDefaultAttribute, and the value that
 * call returns is kept as the property, so the parent and this container hold the same attribute
 * objects.
 */
namespace Unity.Android.Gradle.Manifest;

/// <summary>
/// Represents a container for base attributes used in AndroidManifest element.
/// </summary>
public abstract class BaseAttributesContainer
{
    public AttributeEnumString<ToolsNode> ToolsNode { get; }

    public AttributeStringArray ToolsRemove { get; }

    public AttributeStringArray ToolsReplace { get; }

    public AttributeStringArray ToolsSelector { get; }

    public AttributeStringArray ToolsStrict { get; }

    internal BaseAttributesContainer(BaseElement parent)
    {
        ToolsNode = parent.AddDefaultAttribute(AttributeFactory.CreateToolsNode(parent));
        ToolsRemove = parent.AddDefaultAttribute(AttributeFactory.CreateToolsRemove(parent));
        ToolsReplace = parent.AddDefaultAttribute(AttributeFactory.CreateToolsReplace(parent));
        ToolsSelector = parent.AddDefaultAttribute(AttributeFactory.CreateToolsSelector(parent));
        ToolsStrict = parent.AddDefaultAttribute(AttributeFactory.CreateToolsStrict(parent));
    }

    /// <summary>
    /// Copy constructor: each attribute is rebuilt for the new parent from its counterpart in the
    /// given container, carrying over name, value and version, then registered on the new parent
    /// just as in the first constructor.
    /// </summary>
    internal BaseAttributesContainer(BaseElement parent, BaseAttributesContainer container)
    {
        ToolsNode = parent.AddDefaultAttribute(new AttributeEnumString<ToolsNode>(parent, container.ToolsNode));
        ToolsRemove = parent.AddDefaultAttribute(new AttributeStringArray(parent, container.ToolsRemove));
        ToolsReplace = parent.AddDefaultAttribute(new AttributeStringArray(parent, container.ToolsReplace));
        ToolsSelector = parent.AddDefaultAttribute(new AttributeStringArray(parent, container.ToolsSelector));
        ToolsStrict = parent.AddDefaultAttribute(new AttributeStringArray(parent, container.ToolsStrict));
    }
}
