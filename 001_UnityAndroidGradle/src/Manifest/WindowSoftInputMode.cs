/*
 * Values of the android:windowSoftInputMode attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// How the main window of an activity interacts with the on-screen soft keyboard.
    /// </summary>
    public enum WindowSoftInputMode
    {
        NotSet = 0,
        StateUnspecified,
        StateUnchanged,
        StateHidden,
        StateAlwaysHidden,
        StateVisible,
        StateAlwaysVisible,
        AdjustUnspecified,
        AdjustResize,
        AdjustPan,
    }
}
