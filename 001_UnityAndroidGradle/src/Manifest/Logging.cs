/*
 * Log entry types produced during a manifest merge. Each carries an element ID, a colon-separated
 * path and an event, prints itself as a readable line prefixed with "Conflict: " when flagged, and
 * can be matched against the IDs callers pass when resolving conflicts.
 */
namespace Unity.Android.Gradle.Manifest
{
    class AttributeMergeInfo : MergeStateInfo
    {
        private string NewValue { get; }
        private string PreviousValue { get; }
        internal string AttributeName { get; }

        internal AttributeMergeInfo(uint elementId, string path, MergeStateInfoEvent infoEvent, string attribute, string oldValue, string newValue) : base(elementId, path, infoEvent)
        {
            AttributeName = attribute;
            PreviousValue = oldValue;
            NewValue = newValue;
        }

        internal override string GenerateLogMessage()
        {
            // Conflict is set by MergeState.AddConflict, so the prefix appears only on entries
            // recorded as conflicts.
            string conflictString = Conflict ? "Conflict: " : "";
            switch (Event)
            {
                case MergeStateInfoEvent.Adding:
                    return conflictString + "Adding attribute: " + AttributeName + " with value: " + NewValue + " to: " + Path;
                case MergeStateInfoEvent.Removing:
                    return conflictString + "Removing attribute: " + AttributeName + " with value: " + PreviousValue + " from: " + Path;
                case MergeStateInfoEvent.Modifying:
                    return conflictString + "Modifying attribute: " + AttributeName + " with previous value: " + PreviousValue +
                        " to new value: " + NewValue + " in: " + Path;
                // The fallback message carries no conflict prefix.
                default:
                    return "Unable to generate log while working with Attribute: " + AttributeName + " in Element: " + Path;
            }
        }

        /// <summary>
        /// An attribute entry is resolved by element ID plus attribute name. For example, element 7
        /// and android:exported give 7:android:exported, so the bare element ID alone never matches
        /// an attribute entry.
        /// </summary>
        internal override bool MatchesID(string elementID)
        {
            return string.Format("{0}:{1}", ElementId, AttributeName).Equals(elementID);
        }
    }

    class CustomElementMergeInfo : MergeStateInfo
    {
        internal string Content { get; }

        /// <summary>
        /// Custom element entries use element ID 0, so under the base MatchesID they only match the
        /// ID "0".
        /// </summary>
        internal CustomElementMergeInfo(string path, MergeStateInfoEvent infoEvent, string content) : base(0, path, infoEvent)
        {
            Content = content;
        }

        internal override string GenerateLogMessage()
        {
            string conflictString = Conflict ? "Conflict: " : "";
            // Event prints as its enum member name, e.g. "Removing custom element: ... in: ...".
            return string.Format("{0}{1} custom element: {2} in: {3}", conflictString, Event, Content, Path);
        }
    }

    class ElementMergeInfo : MergeStateInfo
    {
        internal ElementMergeInfo(uint elementId, string path, MergeStateInfoEvent infoEvent) : base(elementId, path, infoEvent) {}

        internal override string GenerateLogMessage()
        {
            string conflictString = Conflict ? "Conflict: " : "";
            // A flagged entry whose path is manifest:application prints as "Conflict: Adding
            // element manifest:application".
            return string.Format("{0}{1} element {2}", conflictString, Event, Path);
        }
    }
}
