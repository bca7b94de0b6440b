/*
 * Plain mutable record pairing one ABI name with an output path.
 */
namespace UnityEditor.Android.PostProcessor.Tasks
{
    internal class GradleBuildResult
    {
        public string ABI { get; set; }

        public string Path { get; set; }
    }
}
