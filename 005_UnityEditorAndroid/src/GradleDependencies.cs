/*
 * Builds the list of extra Gradle dependencies from player settings: the GameActivity set when
 * that entry point is selected, then the frame pacing set when optimized pacing is on. The list is
 * empty when neither applies.
 */
using System.Collections.Generic;
using Unity.Android.Gradle;

using Unity.Android.Types;

namespace UnityEditor.Android
{
    public class GradleDependencies
    {
        public static string[] GetEngineGradleDependencies()
        {
            var dependencies = new List<string>();

            if ((PlayerSettings.Android.applicationEntry & AndroidApplicationEntry.GameActivity) != 0)
                dependencies.AddRange(AndroidGradle.GameActivityDependencies);

            if (PlayerSettings.Android.optimizedFramePacing)
                dependencies.AddRange(AndroidGradle.FramePacingDependencies);

            return dependencies.ToArray();
        }
    }
}
