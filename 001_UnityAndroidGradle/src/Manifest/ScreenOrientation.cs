/*
 * Values of the android:screenOrientation attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Orientation of the activity's display on the device.
    /// </summary>
    public enum ScreenOrientation
    {
        NotSet = 0,
        Unspecified,
        Behind,
        Landscape,
        Portrait,
        ReverseLandscape,
        ReversePortrait,
        SensorLandscape,
        SensorPortrait,
        UserLandscape,
        UserPortrait,
        Sensor,
        FullSensor,
        Nosensor,
        User,
        FullUser,
        Locked,
    }
}
