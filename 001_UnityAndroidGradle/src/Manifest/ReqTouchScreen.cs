/*
 * Values of the android:reqTouchScreen attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Type of touch screen the application requires (uses-configuration).
    /// </summary>
    public enum ReqTouchScreen
    {
        NotSet = 0,
        Undefined,
        Notouch,
        Stylus,
        Finger,
    }
}
