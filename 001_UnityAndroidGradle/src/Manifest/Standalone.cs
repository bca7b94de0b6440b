/*
 * Values of the standalone attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Standalone flag of the XML declaration.
    /// </summary>
    public enum Standalone
    {
        NotSet = 0,
        Yes,
        No,
    }
}
