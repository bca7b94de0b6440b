/*
 * Values of the android:uiOptions attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Extra options for an activity's or application's UI.
    /// </summary>
    public enum UIOptions
    {
        NotSet = 0,
        None,
        SplitActionBarWhenNarrow,
    }
}
