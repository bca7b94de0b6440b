/*
 * A closed set of asset pack delivery modes, each holding the string name used for it. The
 * constructor is private, so the four static instances are the only values and can be compared by
 * reference.
 */
namespace Unity.Android.Types
{
    public class AndroidAssetPackDeliveryType
    {
        /// <summary>
        /// The setter is public, so changing it on a shared instance changes it for every user.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Private, so callers pick one of the shared instances below and never build a new one.
        /// </summary>
        private AndroidAssetPackDeliveryType(string name)
        {
            Name = name;
        }

        // Hide the asset pack from the generated bundle.
        public static readonly AndroidAssetPackDeliveryType None = new AndroidAssetPackDeliveryType(string.Empty);
        // Deliver your asset pack with the app and make it immediately available.
        public static readonly AndroidAssetPackDeliveryType InstallTime = new AndroidAssetPackDeliveryType("install-time");
        // Asynchronously deliver your asset pack once your app is installed.
        public static readonly AndroidAssetPackDeliveryType FastFollow = new AndroidAssetPackDeliveryType("fast-follow");
        // Opt to download your asset pack only when your app actively requests it during runtime.
        public static readonly AndroidAssetPackDeliveryType OnDemand = new AndroidAssetPackDeliveryType("on-demand");
    }
}
