/*
 * Values of the android:screenDensity attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
using System.ComponentModel;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Screen density of a compatible-screens screen entry.
    /// </summary>
    public enum ScreenDensity
    {
        NotSet = 0,
        Ldpi,
        Mdpi,
        Hdpi,
        Xhdpi,
        [Description("280")]
        Dpi280,
        [Description("360")]
        Dpi360,
        [Description("420")]
        Dpi420,
        [Description("480")]
        Dpi480,
        [Description("560")]
        Dpi560,
    }
}
