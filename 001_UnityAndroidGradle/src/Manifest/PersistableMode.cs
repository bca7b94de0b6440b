/*
 * Values of the android:persistableMode attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// How an activity and its task are preserved across device restarts.
    /// </summary>
    public enum PersistableMode
    {
        NotSet = 0,
        PersistRootOnly,
        PersistAcrossReboots,
        PersistNever,
    }
}
