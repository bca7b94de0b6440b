/*
 * Matches the elements of one parsed Gradle block tree against another, and emits C# source text
 * that rebuilds elements. MapOriginalToModified scores every non-empty original child against
 * every non-empty modified child with CompareElements and sorts each candidate list. It then
 * assigns matches one original at a time, and an original with a better score can take a modified
 * element away from a weaker one. CompareElements stores every result in the shared
 * ElementConversionData, so a pair met again, in either order, is answered from that store instead
 * of being recomputed. TemplatedSnippets holds placeholder names found in templates and the C#
 * expressions, written against a projectFiles variable, that produce their values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NiceIO;
using Unity.Android.Gradle.Manifest;

namespace Unity.Android.Gradle
{
    static class GradleTemplateConverterUtils
    {
        /// <summary>
        /// Reverse lookup that finds the key whose value is the given element by scanning the whole
        /// dictionary, so it costs linear time. When several keys share that value, the first in
        /// enumeration order is returned; when none does, key is null and the result is false.
        /// </summary>
        static internal bool TryGetKey(this Dictionary<BaseElement, BaseElement> dict, BaseElement value, out BaseElement key)
        {
            if (dict.ContainsValue(value))
            {
                key = dict.First(kvp => kvp.Value == value).Key;
                return true;
            }
            else
            {
                key = null;
                return false;
            }
        }

        /// <summary>
        /// Returns a map from each non-empty original child of originalParent to its matched
        /// modified child, or to null when nothing with a score above zero could be claimed. Empty
        /// originals get no entry at all, so looking one up with the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        internal static Dictionary<BaseElement, BaseElement> MapOriginalToModified(ElementConversionData elementConversionData, BaseBlock originalParent, BaseBlock modifiedParent)
        {
            var originalElements = GetAllChildElements(originalParent);
            var modifiedElements = GetAllChildElements(modifiedParent);

            Dictionary<BaseElement, List<ElementComparisonResult>> candidatesDic = new Dictionary<BaseElement, List<ElementComparisonResult>> ();
            Dictionary<BaseElement, ElementComparisonResult> elementsMapDic = new Dictionary<BaseElement, ElementComparisonResult>();

            // for each original element save a list of element comparison results
            foreach (var originalElement in originalElements)
            {
                // Empty originals are skipped here and again in the second pass, so they never
                // become keys of the result.
                if (originalElement.IsEmpty()) continue;

                candidatesDic[originalElement] = new List<ElementComparisonResult>();

                foreach (var modifiedElement in modifiedElements)
                {
                    if (modifiedElement.IsEmpty()) continue;

                    // Each comparison is cached in elementConversionData. After this loop the list
                    // is ordered by MatchPoints, highest first, so the mapping pass tries the
                    // strongest candidate before weaker ones.
                    candidatesDic[originalElement].Add(CompareElements(elementConversionData, originalElement, modifiedElement));
                }

                // sort the comparison results by match points
                candidatesDic[originalElement] = candidatesDic[originalElement].OrderByDescending(r => r.MatchPoints).ToList();
            }

            // for each original element map it, ensuring that it's matching the highest score possible
            foreach (var originalElement in originalElements)
            {
                if (originalElement.IsEmpty()) continue;

                // Mapping follows the order of the originals list. A later original can still
                // displace an earlier one that holds the same modified element with a lower score,
                // and the displaced one is then remapped.
                MapOriginalElementToModified(originalElement, candidatesDic, elementsMapDic);
            }

            // A chosen comparison whose score is not above zero becomes null, so an original that
            // only met zero-score candidates ends up unmatched.
            Dictionary<BaseElement, BaseElement> result = elementsMapDic.ToDictionary(keyVal => keyVal.Key, keyVal => keyVal.Value != null && keyVal.Value.MatchScore > ElementComparisonResult.ElementMatchScore.None ? keyVal.Value.Second : null);

            return result;
        }

        /// <summary>
        /// Greedy assignment with displacement: walks the original's candidates best first, skips
        /// blocks or properties whose names differ, and takes the first modified element that no
        /// other original holds. If another original holds it, this one wins only with a strictly
        /// higher MatchScore, and the loser is rerun from its own best candidate. Example: A holds
        /// X with SameName; B meets X with SameName and Identical, a higher enum value, so B takes
        /// X and A moves on to its next candidate or ends with null.
        /// </summary>
        static void MapOriginalElementToModified(BaseElement originalElement, Dictionary<BaseElement, List<ElementComparisonResult>> elementsScoreDictionary, Dictionary<BaseElement, ElementComparisonResult> elementMap)
        {
            // Resetting the entry to null first also clears a displaced original's old match
            // before it searches again, so the All check below never sees a stale claim from this
            // original.
            var originalScores = elementsScoreDictionary[originalElement];

            // assume element match doesn't exist
            elementMap[originalElement] = null;

            // do not proceed further if we have no results
            if (originalScores.Count <= 0)
                return;

            foreach (var result in originalScores)
            {
                // we only interested in potentially matching elements
                // here we compare the names of blocks and properties only
                // because element type check is already done when we've built the results list
                if ((originalElement is BaseBlock && result.Second is BaseBlock && ((BaseBlock)originalElement).GetName() != ((BaseBlock)result.Second).GetName()) ||
                    (originalElement is BaseProperty && result.Second is BaseProperty && ((BaseProperty)originalElement).GetName() != ((BaseProperty)result.Second).GetName()))
                {
                    // Pairs that are not both blocks or both properties are not filtered here.
                    continue;
                }

                // if the match doesn't already exist
                if (elementMap.Values.All(res => res == null || res.Second != result.Second))
                {
                    // No other original holds this modified element, so it is claimed and the
                    // search stops.
                    elementMap[originalElement] = result;
                    break;
                }
                // if the existing match points have lower score for the current original, then remap it
                else
                {
                    // The current holder is found through the same modified element. Scores are
                    // compared as enum values, and a tie keeps the existing holder.
                    var existing = elementMap.First ( keyVal => keyVal.Value?.Second == result.Second).Value;
                    if (existing.MatchScore >= result.MatchScore)
                        continue;

                    elementMap[originalElement] = result;
                    // The displaced original is rerun after its element has been taken. Its own
                    // score for that element is now lower than the new holder's, so the >= check
                    // makes it pass over that element and go on to later candidates.
                    MapOriginalElementToModified(existing.First, elementsScoreDictionary, elementMap);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a flag score for one pair. SameName is set for blocks of the same runtime type
        /// and name, or properties of the same name, and Identical for equal raw text. Name-matched
        /// block pairs also get SameChildrenNames and ChildrenIdentical when every original child
        /// finds such a match among the modified children. Every computed result, including those
        /// from early returns, is added to elementConversionData before it is returned.
        /// </summary>
        static ElementComparisonResult CompareElements(ElementConversionData elementConversionData, BaseElement originalElement, BaseElement modifiedElement)
        {
            // Counts identical non-empty child pairs found during the child scan; it stays zero
            // for results built on any other path.
            int idenicalPropertyCount = 0;

            ElementComparisonResult result;

            // check if we've already compared the elements
            if ((result = elementConversionData.GetComparisonResults().FirstOrDefault(cr => cr.IsComparingElements(originalElement, modifiedElement))) != null)
                return result;

            // check if we've already compared the elements in reverse order
            if ((result = elementConversionData.GetComparisonResults().FirstOrDefault(cr => cr.IsComparingElementsReverse(originalElement, modifiedElement))) != null)
            {
                // we return the reverse comparison result but make a copy of it to not confuse anything with identical props calculation
                result = new ElementComparisonResult(originalElement, modifiedElement, result.MatchScore, idenicalPropertyCount);
                // The reverse hit is stored under this direction, so the next lookup of the same
                // pair is answered by the first check.
                elementConversionData.AddComparisonResult(result);
                return result;
            }

            BaseBlock originalBlock = originalElement as BaseBlock;
            BaseBlock modifiedBlock = modifiedElement as BaseBlock;

            var matchScore = ElementComparisonResult.ElementMatchScore.None;

            // Blocks must also share a runtime type, while properties only need equal names.
            if ((originalElement.GetType() == modifiedElement.GetType() && originalElement is BaseBlock && modifiedElement is BaseBlock && originalBlock.GetName() == modifiedBlock.GetName()) ||
                (originalElement is BaseProperty && modifiedElement is BaseProperty && ((BaseProperty) originalElement).GetName() == ((BaseProperty) modifiedElement).GetName()))
            {
                // if the names are the same, we need to check the sub-blocks for name matches
                matchScore |= ElementComparisonResult.ElementMatchScore.SameName;
            }
            // else we can't have the same name
            else if (!(originalElement is Element || modifiedElement is Element))
            {
                // Neither side is a plain Element and the names did not match, so the pair scores
                // None without raw or child checks. When either side is an Element, comparison
                // goes on to the raw text check even without SameName.
                result = new ElementComparisonResult(originalElement, modifiedElement, ElementComparisonResult.ElementMatchScore.None, idenicalPropertyCount);
                elementConversionData.AddComparisonResult(result);
                return result;
            }

            // if the raw contents are the same, we can skip checking for the sub-blocks for name matches
            if (originalElement.GetRaw() == modifiedElement.GetRaw())
            {
                matchScore |= ElementComparisonResult.ElementMatchScore.Identical;
            }
            else
                // if there are raw values we can't have same sub-block names
                if (originalElement.RawValue != null || modifiedElement.RawValue != null)
                {
                    // A pair with a raw value but different raw text keeps only the SameName flag
                    // it may already carry.
                    result = new ElementComparisonResult(originalElement, modifiedElement, matchScore, idenicalPropertyCount);
                    elementConversionData.AddComparisonResult(result);
                    return result;
                }
                else if ((originalElement is BaseBlock && modifiedElement is BaseBlock))
                {
                    // Both child lists are walked fully for each original child, so the cost grows
                    // with the product of their sizes. Each child pair is also compared
                    // recursively, and that comparison is answered from the cache when it has been
                    // seen before.
                    var originalChildElements = GetAllChildElements(originalBlock);
                    var modifiedChildElements = GetAllChildElements(modifiedBlock);

                    // Both flags start true and are cleared by any original child whose best match
                    // lacks the flag; with no original children, both stay true.
                    bool sameChildrenNames = true;
                    bool identicalChildren = true;

                    idenicalPropertyCount = 0;

                    foreach (var originalChildElement in originalChildElements)
                    {
                        // Holds the best score this original child reaches against any modified
                        // child.
                        ElementComparisonResult.ElementMatchScore originalChildMatchScore = ElementComparisonResult.ElementMatchScore.None;
                        foreach (var modifiedChildElement in modifiedChildElements)
                        {
                            ElementComparisonResult.ElementMatchScore modifiedChildMatchScore = ElementComparisonResult.ElementMatchScore.None;
                            // if the original and modified children are blocks, but their names do not match
                            // then check the next modified child since the original and modified ones can't match each other
                            if ((originalChildElement is BaseBlock &&
                                 modifiedChildElement is BaseBlock &&
                                 ((BaseBlock) originalChildElement).GetName() != ((BaseBlock) modifiedChildElement).GetName()) ||

                                // if the original and modified are properties, but their names don't match
                                // then check the next modified child since the original and modified ones can't match each other
                                (originalChildElement is BaseProperty &&
                                 modifiedChildElement is BaseProperty &&
                                 ((BaseProperty) originalChildElement).GetName() != ((BaseProperty) modifiedChildElement).GetName()))
                            {
                                continue;
                            }

                            // at this point we either have two elements of different types or two elements of the same type and the same name
                            modifiedChildMatchScore |= ElementComparisonResult.ElementMatchScore.SameName;

                            // check if it's identical element by comparing raw values
                            if (originalChildElement.GetRaw() == modifiedChildElement.GetRaw())
                            {
                                // The counter rises once per identical pair, so one original child
                                // identical to two modified children is counted twice.
                                modifiedChildMatchScore |= ElementComparisonResult.ElementMatchScore.Identical;

                                // add to the counter if the element is identical and it's not empty
                                if (!originalChildElement.IsEmpty())
                                    idenicalPropertyCount++;
                            }

                            // since now we know that either blocks or properties are the same and they have the same name
                            // we proceed to check if they're also matching at sub-level
                            var elementComparisonResult = CompareElements(elementConversionData, originalChildElement, modifiedChildElement);

                            // determine the child matching score
                            ElementComparisonResult.ElementMatchScore childElementMatchScore = elementComparisonResult.MatchScore;

                            // The child's own recursive result lifts this pair: SameName there
                            // becomes SameChildrenNames here, and Identical becomes
                            // ChildrenIdentical.
                            if ((childElementMatchScore & ElementComparisonResult.ElementMatchScore.SameName) != 0)
                                modifiedChildMatchScore |= ElementComparisonResult.ElementMatchScore.SameChildrenNames;

                            if ((childElementMatchScore & ElementComparisonResult.ElementMatchScore.Identical) != 0)
                                modifiedChildMatchScore |= ElementComparisonResult.ElementMatchScore.ChildrenIdentical;

                            // update match score for the child to the highest score found
                            if (modifiedChildMatchScore > originalChildMatchScore)
                                originalChildMatchScore = modifiedChildMatchScore;
                        }

                        // The best score is chosen by enum value, so the flags tested here come
                        // from the single highest-valued pair, not from a union across pairs.
                        if ((originalChildMatchScore & ElementComparisonResult.ElementMatchScore.SameName) == 0)
                            sameChildrenNames = false;

                        if ((originalChildMatchScore & ElementComparisonResult.ElementMatchScore.Identical) == 0)
                            identicalChildren = false;
                    }

                    if (sameChildrenNames)
                    {
                        matchScore |= ElementComparisonResult.ElementMatchScore.SameChildrenNames;
                    }

                    if (identicalChildren)
                    {
                        matchScore |= ElementComparisonResult.ElementMatchScore.ChildrenIdentical;
                    }
                }

            // Reached when the names matched or an Element was involved, after the raw and child
            // checks; the count is non-zero only from the child scan.
            result = new ElementComparisonResult(originalElement, modifiedElement, matchScore, idenicalPropertyCount);
            elementConversionData.AddComparisonResult(result);
            return result;
        }

        /// <summary>
        /// Emits a C# declaration that constructs an element of the same class. Block is tested
        /// first, so it always receives its name. Other blocks get the name argument only when it
        /// differs from the class name ignoring case: a BuildType named release yields var v = new
        /// BuildType("release");, while a matching name yields a parameterless call.
        /// </summary>
        static internal string GetClassConstructor(BaseElement element, string elementVarName)
        {
            var klass = element.GetType();

            if (element is Block)
                return "var " + elementVarName + " = new Block(\"" + ((Block) element).GetName() + "\");";
            if (element is BaseBlock && klass.Name.ToLower() != ((BaseBlock)element).GetName().ToLower())
                return "var " + elementVarName + " = new " + klass.Name + "(\"" + ((BaseBlock)element).GetName() + "\");";

            return "var " + elementVarName + " = new " + klass.Name + "();";
        }

        /// <summary>
        /// value is pasted in as constructor argument source text, so it must already be valid C#,
        /// with quotes around strings. Passing 5 gives var e = new ClassName(5);.
        /// </summary>
        static internal string GetCustomElementConstructor(Element element, string elementVarName, string value)
        {
            var klass = element.GetType();
            return "var " + elementVarName + " = new " + klass.Name + "(" + value + ");";
        }

        /// <summary>
        /// Materialized to a list because callers walk it repeatedly inside nested loops.
        /// </summary>
        static List<BaseElement> GetAllChildElements(BaseBlock parentElement)
        {
            return parentElement.AllElements().ToList();
        }

        /// <summary>
        /// Returns the enum member as qualified C# source text for generated code; any value not
        /// listed throws ArgumentException.
        /// </summary>
        static internal string GetAssignString(AssignType assignType)
        {
            switch (assignType)
            {
                case AssignType.None: return "AssignType.None";
                case AssignType.Equals: return "AssignType.Equals";
                case AssignType.PlusEquals: return "AssignType.PlusEquals";
                case AssignType.Column: return "AssignType.Column";
                case AssignType.Parentheses: return "AssignType.Parentheses";
                case AssignType.Brackets: return "AssignType.Brackets";
                case AssignType.EqualsBrackets: return "AssignType.EqualsBrackets";
                case AssignType.SetFunction: return "AssignType.SetFunction";
                default: throw new ArgumentException("Invalid assign value");
            }
        }
    }

    /// <summary>
    /// Maps template placeholder tokens to C# expression text that reads the matching value from a
    /// projectFiles object when the generated code runs. The three tables separate placeholders for
    /// property values, whole blocks, and raw elements or element lists.
    /// </summary>
    static class TemplatedSnippets
    {
        static readonly Dictionary<string, string> s_TemplatedPropertyValues;
        static readonly Dictionary<string, string> s_TemplatedBlockValues;
        static readonly Dictionary<string, string> s_TemplatedRawElementValues;

        /// <summary>
        /// Only the placeholder names are exposed; values are read through the TryGet methods.
        /// </summary>
        internal static IEnumerable<string> TemplatedProperties => s_TemplatedPropertyValues.Keys;
        internal static IEnumerable<string> TemplatedBlocks => s_TemplatedBlockValues.Keys;
        internal static IEnumerable<string> TemplatedRawElements => s_TemplatedRawElementValues.Keys;

        /// <summary>
        /// Placeholder names that have no entry in any of the three tables.
        /// </summary>
        public static IReadOnlyList<string> UnusedTemplatedNames = new List<string>
        {
            "**BUILT_APK_LOCATION**",
            "**ARTIFACTORYREPOSITORY**"
        };

        /// <summary>
        /// Returns false with a null value when the name is not a property placeholder. Names match
        /// exactly and case-sensitively, asterisks included.
        /// </summary>
        static internal bool TryGetTemplatedProperty(string name, out string value)
        {
            return s_TemplatedPropertyValues.TryGetValue(name, out value);
        }

        static internal bool TryGetTemplatedBlock(string name, out string value)
        {
            return s_TemplatedBlockValues.TryGetValue(name, out value);
        }

        static internal bool TryGetTemplatedRawElement(string name, out string value)
        {
            return s_TemplatedRawElementValues.TryGetValue(name, out value);
        }

        /// <summary>
        /// Runs once before the first use of any member of the class, so the tables are filled
        /// before any lookup or name enumeration.
        /// </summary>
        static TemplatedSnippets()
        {
            // Several expressions strip what the stock script adds. **JVM_HEAP_SIZE** turns a
            // JvmArgs value of -Xmx4096M into 4096, and **STREAMING_ASSETS** turns raw text
            // unityStreamingAssets=.a, .b into .a,.b. The MINIFY entries yield null when no build
            // type of that name exists.
            s_TemplatedPropertyValues = new Dictionary<string, string>
            {
                { "**NDKPATH**", "projectFiles.UnityLibraryBuildGradle.Android.NdkPath.Get()" },
                { "**APIVERSION**", "projectFiles.UnityLibraryBuildGradle.Android.CompileSdkVersion.GetRaw()"},
                { "**BUILDTOOLS**", "projectFiles.UnityLibraryBuildGradle.Android.BuildToolsVersion.Get()"},
                { "**MINSDKVERSION**", "projectFiles.UnityLibraryBuildGradle.Android.DefaultConfig.MinSdkVersion.GetRaw()"},
                { "**TARGETSDKVERSION**", "projectFiles.UnityLibraryBuildGradle.Android.DefaultConfig.TargetSdkVersion.GetRaw()"},
                { "**ABIFILTERS**", "projectFiles.UnityLibraryBuildGradle.Android.DefaultConfig.Ndk.AbiFilters.GetRaw()" },
                { "**VERSIONCODE**", "projectFiles.UnityLibraryBuildGradle.Android.DefaultConfig.VersionCode.GetRaw()" },
                { "**VERSIONNAME**", "projectFiles.UnityLibraryBuildGradle.Android.DefaultConfig.VersionName.Get()" },
                { "**USER_PROGUARD**", "projectFiles.UnityLibraryBuildGradle.Android.DefaultConfig.ConsumerProguardFiles.GetRaw().Replace(\"'proguard-unity.txt'\", string.Empty)" },
                { "**BUILTIN_NOCOMPRESS**", "projectFiles.UnityLibraryBuildGradle.Android.AaptOptions.NoCompress.GetRaw().Replace(\" + unityStreamingAssets.tokenize(', ')\", string.Empty)" },
                { "**MINIFY_RELEASE**", "((BuildType)projectFiles.LauncherBuildGradle.Android.BuildTypes.GetElements().FirstOrDefault(e => e is BuildType bt && bt.GetName() == \"release\"))?.MinifyEnabled.GetRaw()" },
                { "**MINIFY_DEBUG**", "((BuildType)projectFiles.LauncherBuildGradle.Android.BuildTypes.GetElements().FirstOrDefault(e => e is BuildType bt && bt.GetName() == \"debug\"))?.MinifyEnabled.GetRaw()" },
                { "**JVM_HEAP_SIZE**", "projectFiles.GradleProperties.JvmArgs.Get().Replace(\"-Xmx\", string.Empty).TrimEnd('M')" },
                { "**STREAMING_ASSETS**", "projectFiles.GradleProperties.UnityStreamingAssets.GetRaw().Replace(\" \", string.Empty).Replace(\"unityStreamingAssets=\", string.Empty)" },
                { "**DIR_UNITYPROJECT**", "System.IO.Directory.GetParent(System.IO.Path.Combine(UnityEngine.Application.dataPath))?.FullName"},
                { "**APPLICATIONID**", "projectFiles.LauncherBuildGradle.Android.DefaultConfig.ApplicationId.Get()"},
                { "**LIBSDKTARGET**", "projectFiles.UnityLibraryBuildGradle.Android.DefaultConfig.TargetSdkVersion.Get()"},
                { "**NAMESPACE**", "projectFiles.UnityLibraryBuildGradle.Android.Namespace.Get()"}
            };

            // Entries that search with FirstOrDefault and Contains return the first element whose
            // raw text contains the marker, and null when none does.
            s_TemplatedBlockValues = new Dictionary<string, string>
            {
                { "**PACKAGING_OPTIONS**", "projectFiles.UnityLibraryBuildGradle.Android.PackagingOptions" },
                { "**IL_CPP_BUILD_SETUP**", "projectFiles.UnityLibraryBuildGradle.GetElements().FirstOrDefault(el => el.GetRaw().Contains(\"def getSdkDir()\"))"},
                { "**SOURCE_BUILD_SETUP**", "projectFiles.UnityLibraryBuildGradle.GetElements().FirstOrDefault(el => el.GetRaw().Contains(\"def BuildUnityLibraries(String unityTarget, String unityConfig)\"))" },
                { "**EXTERNAL_SOURCES**", "projectFiles.UnityLibraryBuildGradle.GetElements().FirstOrDefault(el => el.GetRaw().Contains(\"android.sourceSets.main\"))" },
                { "**SPLITS**", "projectFiles.UnityLibraryBuildGradle.Android.GetElements().FirstOrDefault(el => el.GetRaw().Contains(\"splits {\"))" },
                { "**SPLITS_VERSION_CODE**", "projectFiles.UnityLibraryBuildGradle.Android.GetElements().FirstOrDefault(el => el.GetRaw().Contains(\"def baseAbiVersionCode\"))" },
                { "**LAUNCHER_SOURCE_BUILD_SETUP**", "projectFiles.UnityLibraryBuildGradle.GetElements().FirstOrDefault(el => el.GetRaw().Contains(\"android {\"))" },
                { "**DEFAULT_CONFIG_SETUP**", "projectFiles.UnityLibraryBuildGradle.Android.DefaultConfig.GetElements().FirstOrDefault(e => e is ExternalNativeBuild)" },
                { "**SIGN**", "projectFiles.LauncherBuildGradle.Android.SigningConfigs" },
                { "**GOOGLE_PLAY_DEPENDENCIES**", "projectFiles.LauncherBuildGradle.Android.AndroidComponents" }
            };

            // The list entries drop the specific stock lines named in their filters, such as the
            // library plugin and the launcher and unityLibrary includes, so only other lines
            // remain. **BUILD_SCRIPT_DEPS** takes the last matching plugin, not the first.
            s_TemplatedRawElementValues = new Dictionary<string, string>
            {
                { "**DEPS**", "projectFiles.UnityLibraryBuildGradle.Dependencies.GetElements().Where(dep => dep.GetRaw() != \"implementation fileTree(dir: 'libs', include: ['*.jar'])\").ToList()" },
                { "**INCLUDES**", "projectFiles.GradleSettings.IncludeList.GetElements().Where(d => d.GetRaw() != \"include ':launcher'\" && d.GetRaw() != \"include ':unityLibrary'\").ToList()" },
                { "**APPLY_PLUGINS**", "projectFiles.UnityLibraryBuildGradle.ApplyPluginList.GetElements().Where(d => d.GetRaw() != \"apply plugin: 'com.android.library'\").ToList()" },
                { "**PLAY_ASSET_PACKS**", "projectFiles.UnityLibraryBuildGradle.Android.AssetPacks" },
                { "**BUILD_SCRIPT_DEPS**", "projectFiles.ProjectLevelBuildGradle.Plugins.GetElements().LastOrDefault(e => e.GetRaw().Contains(\"org.jetbrains.kotlin.android\"))" },
                { "**ADDITIONAL_PROPERTIES**", "projectFiles.GradleProperties.GetElements()" },
                { "**SIGNCONFIG**", "((BuildType)projectFiles.LauncherBuildGradle.Android.BuildTypes.GetElements().FirstOrDefault(e => e is BuildType bt && (bt.GetName() == \"debug\" || bt.GetName() == \"release\")))?.SigningConfig" }
            };
        }
    }
}
