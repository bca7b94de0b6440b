/*
 * Compile-time string values naming initial launch window modes.
 */
namespace Unity.Android.Types
{
    public class AndroidInitialLaunchType
    {
        public const string Maximize = "maximize";
        public const string Tablet = "tablet";
        public const string Phone = "phone";
    }
}
