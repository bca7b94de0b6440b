/*
 * Values of the android:configChanges attribute, read and written through AttributeEnumArray, which joins
 * several members with '|'. Each member is written as its name with the first letter lowered and
 * parsed back ignoring case, so the member names spell the manifest values exactly and carry no
 * Description.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Configuration changes that an activity handles itself.
    /// </summary>
    public enum ConfigChanges
    {
        Mcc,
        Mnc,
        Locale,
        Touchscreen,
        Keyboard,
        KeyboardHidden,
        Navigation,
        Orientation,
        ScreenLayout,
        UiMode,
        ScreenSize,
        SmallestScreenSize,
        FontScale,
        LayoutDirection,
        Density,
        ColorMode,
        FontWeightAdjustment,
        GrammaticalGender,
    }
}
