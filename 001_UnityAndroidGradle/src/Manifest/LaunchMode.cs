/*
 * Values of the android:launchMode attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Instruction on how an activity is launched into a task.
    /// </summary>
    public enum LaunchMode
    {
        NotSet = 0,
        Standard,
        SingleTop,
        SingleTask,
        SingleInstance,
        SingleInstancePerTask,
    }
}
