/*
 * Values of the android:targetSandboxVersion attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
using System.ComponentModel;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Target sandbox for the application; higher versions have a higher level of security.
    /// </summary>
    public enum TargetSandboxVersion
    {
        NotSet = 0,
        [Description("1")]
        Version1,
        [Description("2")]
        Version2,
    }
}
