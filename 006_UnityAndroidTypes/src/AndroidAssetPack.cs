/*
 * Describes one asset pack: its name, how it is delivered, and whether a Gradle file is created.
 */
namespace Unity.Android.Types
{
    public class AndroidAssetPack
    {
        public string Name { get; set; }
        public bool CreateGradleFile { get; set; }
        public AndroidAssetPackDeliveryType DeliveryType { get; set; }
    }
}
