/*
 * Base record for one logged merge event: the element's ID, the event, its path, the Conflict and
 * Resolved flags, and the dependency IDs of the element and, when given, of its replacement.
 * Subclasses turn it into a log message.
 */
using System.Collections.Generic;

namespace Unity.Android.Gradle
{
    internal abstract class MergeStateInfo
    {
        internal uint ElementId { get; }
        protected IReadOnlyList<uint> m_NewDependencies { get; } = new List<uint>();
        protected IReadOnlyList<uint> m_OldDependencies { get; } = new List<uint>();
        internal abstract string GenerateLogMessage();

        internal MergeStateInfoEvent Event { get; }
        internal string Path { get; }
        
        internal bool Conflict { get; set; } = false;
        
        internal bool Resolved { get; set; } = false;
        
        internal MergeStateInfo(string path, MergeStateInfoEvent infoEvent, BaseElement element, BaseElement newElement = null)
        {
            ElementId = element.GetID();
            Event = infoEvent;
            Path = path;
            m_OldDependencies = element.GetElementDependenciesIDs();
            // Null when no newElement is passed.
            m_NewDependencies = newElement?.GetElementDependenciesIDs();
        }
    }
}
