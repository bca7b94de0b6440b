/*
 * Wraps the uses-permission-sdk-23 manifest element and exposes its name and maxSdkVersion
 * attributes as typed accessors. Both constructors build an AttributesContainer that registers
 * each attribute on the owning element, so the property and the element hold the same attribute
 * object. The copy constructor, which Clone calls, gives the new wrapper new attribute objects
 * built from the source's values and bound to the copy.
 */
namespace Unity.Android.Gradle.Manifest
{
  /// <summary>
  /// Usage of the uses-permission-sdk-23 manifest element and its attributes.
  /// </summary>
  public sealed class UsesPermissionSdk23 : BaseElement
  {
    /// <summary>
    /// The attributes of this XML element.
    /// </summary>
    public AttributesContainer Attributes { get; }

    /// <summary>
    /// Create an instance of accessor for SDK23 uses permission element.
    /// </summary>
    public UsesPermissionSdk23() : base("uses-permission-sdk-23")
    {
      // The container is built in the constructor body, after the base constructor has run,
      // because it registers its attributes on this element.
      Attributes = new AttributesContainer(this);
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="usesPermissionSdk23">UsesPermissionSdk23 element that's being copied.</param>
    public UsesPermissionSdk23(UsesPermissionSdk23 usesPermissionSdk23) : base(usesPermissionSdk23)
    {
      // New attribute objects are made from the source's values, so editing the copy leaves the
      // source unchanged.
      Attributes = new AttributesContainer(this, usesPermissionSdk23.Attributes);
    }

    /// <summary>
    /// Custom UsesPermissionSdk23 element clone.
    /// </summary>
    /// <returns>UsesPermissionSdk23 element wrapper clone of this UsesPermissionSdk23 instance.</returns>
    internal override BaseElement Clone()
    {
      // Goes through the copy constructor, so the clone owns its own attributes.
      return new UsesPermissionSdk23(this);
    }

    /// <summary>
    /// Attributes for uses-permission-sdk-23 manifest element.
    /// </summary>
    public sealed class AttributesContainer : BaseAttributesContainer
    {
      /// <summary>
      /// Accessor for Name attribute of uses-permission-sdk-23 element.
      /// </summary>
      public AttributeString Name { get; }

      /// <summary>
      /// Accessor for MaxSdkVersion attribute of uses-permission-sdk-23 element.
      /// </summary>
      public AttributeInteger MaxSdkVersion { get; }

      /// <summary>
      /// The accessor keeps the object that AddDefaultAttribute returns, so writes through Name or
      /// MaxSdkVersion reach the element's attribute set.
      /// </summary>
      internal AttributesContainer(BaseElement parent) : base(parent)
      {
        Name = parent.AddDefaultAttribute<AttributeString>(AttributeFactory.CreateName(parent));
        MaxSdkVersion = parent.AddDefaultAttribute<AttributeInteger>(AttributeFactory.CreateMaxSdkVersion(parent));
      }

      internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
      {
        // Each attribute is rebuilt with the new parent, not taken from the source container.
        Name = parent.AddDefaultAttribute(new AttributeString(parent, container.Name));
        MaxSdkVersion = parent.AddDefaultAttribute(new AttributeInteger(parent, container.MaxSdkVersion));
      }
    }
  }
}
