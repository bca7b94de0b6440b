/*
 * Merging side of a manifest tag operator. Merger merges attributes and custom elements itself and
 * then lets the operator merge the element's typed children, recording results in a MergeState.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Implemented by operators that can merge the typed children of their tag.
    /// </summary>
    interface IMergeable : IOperator
    {
        /// <summary>
        /// Merges the typed children of mods into baseElement, changing baseElement in place.
        /// </summary>
        void Merge(BaseElement baseElement, BaseElement mods, MergeState mergeState);
    }
}
