/*
 * Values of the android:documentLaunchMode attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// How a new instance of an activity is added to a task each time it is launched.
    /// </summary>
    public enum DocumentLaunchMode
    {
        NotSet = 0,
        IntoExisting,
        Always,
        None,
        Never,
    }
}
