/*
 * Wraps the uses-sdk manifest element and exposes minSdkVersion, maxSdkVersion and
 * targetSdkVersion as integer attribute accessors. The constructor builds a container that creates
 * each attribute through AttributeFactory and registers it on the element as a default attribute.
 * The copy constructor, used by Clone, instead builds each attribute from the source's so that the
 * two wrappers never share attribute objects.
 */
namespace Unity.Android.Gradle.Manifest
{
  /// <summary>
  /// Usage of uses-sdk element and its attributes.
  /// </summary>
  public sealed class UsesSdk : BaseElement
  {
    /// <summary>
    /// Container for uses-sdk attributes.
    /// </summary>
    public AttributesContainer Attributes { get; }

    /// <summary>
    /// Create an instance of accessor for uses SDK element.
    /// </summary>
    public UsesSdk() : base("uses-sdk")
    {
      // The container needs the fully built base element, because it adds the three version
      // attributes to it.
      Attributes = new AttributesContainer(this);
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="usesSdk">UsesSdk element that's being copied.</param>
    public UsesSdk(UsesSdk usesSdk) : base(usesSdk)
    {
      // Copying per attribute lets a cloned manifest change, for example, targetSdkVersion without
      // touching the source element.
      Attributes = new AttributesContainer(this, usesSdk.Attributes);
    }

    /// <summary>
    /// Uses SDK implementation of element cloning.
    /// </summary>
    /// <returns>UsesSdk element wrapper clone of this instance.</returns>
    internal override BaseElement Clone()
    {
      // Clone always yields an independent UsesSdk through the copy constructor.
      return new UsesSdk(this);
    }

    /// <summary>
    /// Provides access to uses-sdk element attributes.
    /// </summary>
    public sealed class AttributesContainer : BaseAttributesContainer
    {
      /// <summary>
      /// Accessor for attribute minSdkVersion of uses-sdk element.
      /// </summary>
      public AttributeInteger MinSdkVersion { get; }

      /// <summary>
      /// Accessor for attribute maxSdkVersion of uses-sdk element.
      /// </summary>
      public AttributeInteger MaxSdkVersion { get; }

      /// <summary>
      /// Accessor for attribute targetSdkVersion of uses-sdk element.
      /// </summary>
      public AttributeInteger TargetSdkVersion { get; }

      /// <summary>
      /// The three attributes are registered in a fixed order on the parent, and each property
      /// keeps the object that was registered.
      /// </summary>
      internal AttributesContainer(BaseElement parent) : base(parent)
      {
        MinSdkVersion = parent.AddDefaultAttribute<AttributeInteger>(AttributeFactory.CreateMinSdkVersion(parent));
        MaxSdkVersion = parent.AddDefaultAttribute<AttributeInteger>(AttributeFactory.CreateMaxSdkVersion(parent));
        TargetSdkVersion = parent.AddDefaultAttribute<AttributeInteger>(AttributeFactory.CreateTargetSdkVersion(parent));
      }

      /// <summary>
      /// The base constructor gets the source container as well, and each attribute is then copied
      /// with the new parent as its owner.
      /// </summary>
      internal AttributesContainer(BaseElement parent, AttributesContainer container) : base(parent, container)
      {
        MinSdkVersion = parent.AddDefaultAttribute(new AttributeInteger(parent, container.MinSdkVersion));
        MaxSdkVersion = parent.AddDefaultAttribute(new AttributeInteger(parent, container.MaxSdkVersion));
        TargetSdkVersion = parent.AddDefaultAttribute(new AttributeInteger(parent, container.TargetSdkVersion));
      }
    }
  }
}
