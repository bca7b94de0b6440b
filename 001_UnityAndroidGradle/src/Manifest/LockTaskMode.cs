/*
 * Values of the android:lockTaskMode attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
using System.ComponentModel;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// How an activity is displayed when the device runs in lock task mode.
    /// </summary>
    public enum LockTaskMode
    {
        NotSet = 0,
        Normal,
        Never,
        [Description("if_whitelisted")]
        IfWhitelisted,
        Always,
    }
}
