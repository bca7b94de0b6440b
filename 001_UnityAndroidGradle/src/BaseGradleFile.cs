/*
 * Root of a file's element tree, where conflict resolution calls from any element below end and
 * their element IDs are stored in a set.
 */
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle
{
    public abstract class BaseGradleFile : BaseBlock
    {
        /// <summary>
        /// Builds a new list on each call; the set has already dropped duplicates, and the order
        /// isn't guaranteed.
        /// </summary>
        internal IReadOnlyList<uint> ResolvedElements => m_ResolvedElements.ToList();
        private readonly HashSet<uint> m_ResolvedElements = new HashSet<uint>();
        private protected BaseGradleFile() {}

        private protected BaseGradleFile(string blockName) : base(blockName) {}
        private protected BaseGradleFile(BaseGradleFile block) : base(block) {}

        private protected override void ResolveConflict(uint elementId)
        {
            m_ResolvedElements.Add(elementId);
        }
    }
}
