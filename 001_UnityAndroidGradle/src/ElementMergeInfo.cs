/*
 * Describes a change to one element during a merge and formats it as a log message. The message
 * names the event and the path, plus the old and new dependency IDs when a modification changes
 * them. Unresolved conflicts get a 'Conflict: ' prefix.
 */
namespace Unity.Android.Gradle
{
    internal class ElementMergeInfo : MergeStateInfo
    {
        internal ElementMergeInfo(string path, MergeStateInfoEvent infoEvent, BaseElement element, BaseElement newElement = null) : base(path, infoEvent, element, newElement) { }

        internal override string GenerateLogMessage()
        {
            // A null dependency list, such as when no new element was given, prints as empty.
            string oldDependencyIDs = m_OldDependencies == null ? string.Empty : string.Join(", ", m_OldDependencies);
            string newDependencyIDs = m_NewDependencies == null ? string.Empty : string.Join(", ", m_NewDependencies);
            string conflict = Conflict && !Resolved ? "Conflict: " : "";

            string message = $"{conflict}{Event} element {Path}";

            if (Event == MergeStateInfoEvent.Modifying && oldDependencyIDs != newDependencyIDs)
                message += $"\nChanging element dependencies from {oldDependencyIDs} to: {newDependencyIDs}";

            return message;
        }
    }
}
