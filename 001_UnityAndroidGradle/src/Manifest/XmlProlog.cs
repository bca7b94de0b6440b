/*
 * Models the XML declaration at the top of the manifest as an element named "xml", with version,
 * encoding and standalone exposed as attribute accessors. Unlike the element wrappers, its
 * AttributesContainer has no base class and takes only the element, yet it still registers each
 * attribute on that element through AddDefaultAttribute. The standalone attribute is typed by the
 * Standalone enum rather than a free string. Copying goes through the copy constructor, which
 * rebuilds each attribute from the source's so the copy and the original don't share attribute
 * objects.
 */
using System.Collections.Generic;
using System.Xml;

namespace Unity.Android.Gradle.Manifest
{
  /// <summary>
  /// XML prolog declaration wrapper for accessing element attributes for intellisense and dropdown selection.
  /// </summary>
  public sealed class XmlProlog : BaseElement
  {
    /// <summary>
    /// Default value of declaration version attribute.
    /// </summary>
    public const string DefaultVersion = "1.0";

    /// <summary>
    /// Default value of declaration encoding attribute.
    /// </summary>
    public const string DefaultEncoding = "utf-8";

    /// <summary>
    /// Accessor for the attributes of XML declaration element.
    /// </summary>
    public AttributesContainer DeclarationAttributes { get; }

    /// <summary>
    /// Default XmlDeclaration constructor.
    /// </summary>
    public XmlProlog() : base("xml")
    {
      // The container registers version, encoding and standalone on this element, so it must run
      // after the base constructor.
      DeclarationAttributes = new AttributesContainer(this);
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="xmlProlog">XmlDeclaration element that's being copied.</param>
    public XmlProlog(XmlProlog xmlProlog) : base(xmlProlog)
    {
      // The new container copies the source's declaration attribute values into attributes owned
      // by this instance.
      DeclarationAttributes = new AttributesContainer(this, xmlProlog.DeclarationAttributes);
    }

    /// <summary>
    /// Custom XmlDeclaration element clone.
    /// </summary>
    /// <returns>XmlDeclaration element wrapper clone of this XmlDeclaration instance.</returns>
    internal override BaseElement Clone()
    {
      // Clone keeps the declaration independent of the source by using the copy constructor.
      return new XmlProlog(this);
    }

    /// <summary>
    /// Container class providing access to XmlDeclaration element attributes.
    /// </summary>
    public sealed class AttributesContainer
    {
      /// <summary>
      /// Accessor for the version attribute in XmlDeclaration element.
      /// </summary>
      public AttributeString Version { get; }

      /// <summary>
      /// Accessor for the encoding attribute in XmlDeclaration element.
      /// </summary>
      public AttributeString Encoding { get; }

      /// <summary>
      /// Accessor ofr the standalone attribute in XmlDeclaration element.
      /// </summary>
      public AttributeEnumString<Standalone> Standalone { get; }

      internal List<BaseAttribute> DefaultAttributes = new List<BaseAttribute>();

      /// <summary>
      /// Each attribute comes from AttributeFactory and is registered on the parent; the property
      /// keeps the registered object.
      /// </summary>
      internal AttributesContainer(BaseElement parent)
      {
        Version = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateVersion(parent));
        Encoding = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateEncoding(parent));
        Standalone = parent.AddDefaultAttribute<AttributeEnumString<Standalone>>(
          AttributeFactory.CreateStandalone(parent));
      }

      /// <summary>
      /// The attributes are copied one by one, each bound to the new parent, in the same order as
      /// the default constructor.
      /// </summary>
      internal AttributesContainer(BaseElement parent, AttributesContainer container)
      {
        Version = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Version));
        Encoding = parent.AddDefaultAttribute<AttributeString>(new AttributeString(parent, container.Encoding));
        Standalone = parent.AddDefaultAttribute<AttributeEnumString<Standalone>>(
          new AttributeEnumString<Standalone>(parent, container.Standalone));
      }
    }
  }
}
