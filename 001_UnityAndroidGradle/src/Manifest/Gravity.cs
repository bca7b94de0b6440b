/*
 * Values of the android:gravity attribute, read and written through AttributeEnumArray, which joins
 * several members with '|'. Each member is written as its name with the first letter lowered and
 * parsed back ignoring case, so the member names spell the manifest values exactly and carry no
 * Description.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Initial placement of an activity launched in freeform mode (layout element).
    /// </summary>
    public enum Gravity
    {
        Top,
        Bottom,
        Left,
        Right,
        Center_vertical,
        Fill_vertical,
        Center_horizontal,
        Fill_horizontal,
        Center,
        Fill,
        Clip_vertical,
        Clip_horizontal,
        Start,
        End,
    }
}
