/*
 * Values of the android:foregroundServiceType attribute, read and written through AttributeEnumArray, which joins
 * several members with '|'. Each member is written as its name with the first letter lowered and
 * parsed back ignoring case, so the member names spell the manifest values exactly and carry no
 * Description.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Kinds of work a foreground service performs.
    /// </summary>
    public enum ForegroundServiceType
    {
        Camera,
        ConnectedDevice,
        DataSync,
        Health,
        Location,
        MediaPlayback,
        MediaProcessing,
        MediaProjection,
        Microphone,
        PhoneCall,
        RemoteMessaging,
        ShortService,
        SpecialUse,
        SystemExempted,
    }
}
