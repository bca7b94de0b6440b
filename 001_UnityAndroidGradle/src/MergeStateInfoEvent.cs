/*
 * What a logged merge step did to an element.
 */
namespace Unity.Android.Gradle
{
    internal enum MergeStateInfoEvent
    {
        Adding,
        Removing,
        Modifying,
        Rewriting
    }
}
