/*
 * Collects the outcome of a merge: an ordered log of every entry, a separate list of conflicts,
 * and a stack of element names that forms the current path. Merger clones a state before each
 * sub-step and folds the clone back with MergeLogs. Entries are therefore shared by reference
 * between states, and flags set on one entry are seen from every state holding it. Conflict checks
 * compare new entries against paths and attribute names already logged. ResolveConflicts later
 * marks conflicts resolved by ID, so they drop out of Conflicts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle.Manifest
{
    class MergeState
    {
        const string k_PathSeparator = ":";

        /// <summary>
        /// Kept in step with m_PathList by EnterElement and ExitElement, and read by GetPath(name).
        /// </summary>
        string m_Path = string.Empty;
        List<string> m_PathList = new List<string>();
        List<MergeStateInfo> m_Log = new List<MergeStateInfo>();
        List<MergeStateInfo> m_Conflicts = new List<MergeStateInfo>();
        List<string> m_UserResolvedConflicts = new List<string>();

        internal IReadOnlyList<MergeStateInfo> Log { get { return m_Log; } }

        /// <summary>
        /// Resolved conflicts are filtered out on every read, and each read builds a new list.
        /// </summary>
        internal IReadOnlyList<MergeStateInfo> Conflicts { get { return m_Conflicts.Where(c => !c.Resolved).ToList(); } }

        internal string GetPath() => string.Join(k_PathSeparator, m_PathList);

        /// <summary>
        /// With path list manifest, application and name activity this gives
        /// manifest:application:activity. At the root the path is empty, so the result starts with
        /// the separator, as in :manifest.
        /// </summary>
        internal string GetPath(string name) => m_Path + k_PathSeparator + name;

        internal void EnterElement(BaseElement element)
        {
            m_PathList.Add(element.GetUniqueName());
            m_Path = string.Join(k_PathSeparator, m_PathList);
        }

        internal void ExitElement()
        {
            // Exiting at the root leaves the path empty instead of throwing.
            if (m_PathList.Count > 0)
                m_PathList.RemoveAt(m_PathList.Count - 1);
            m_Path = string.Join(k_PathSeparator, m_PathList);
        }

        /// <summary>
        /// The loop also returns true when any non-attribute entry's path ends with the name of an
        /// element on the current path. This is a plain text suffix match, so any path ending in
        /// the same characters counts as well.
        /// </summary>
        internal bool ElementOrParentWasChanged(string name)
        {
            if (ElementWasChanged(name))
                return true;

            for (int i = m_PathList.Count - 1; i >= 0; i--)
            {
                if (Log.Any(l => l.GetType() != typeof(AttributeMergeInfo) && l.Path.EndsWith(m_PathList[i])))
                    return true;
            }

            return false;
        }

        internal bool ElementWasChanged(string name)
        {
            // First test: an attribute with this name was already logged at the current path.
            // Second test: any entry was logged at this name's own path, which is skipped for null
            // or empty names.
            if (Log.Any(l => l.Path.Equals(GetPath()) && (l is AttributeMergeInfo) && (l as AttributeMergeInfo).AttributeName == name))
                return true;
            if (Log.Any(l => !string.IsNullOrEmpty(name) && l.Path.Equals(GetPath(name))))
                return true;
            return false;
        }

        internal void MergeLogs(MergeState mergeState)
        {
            // Entries are compared by reference, so the entries a clone inherited are not added
            // twice and only new ones are appended.
            m_Log.AddRange(mergeState.Log.Where(l => !m_Log.Contains(l)));
            m_Conflicts.AddRange(mergeState.m_Conflicts.Where(l => !m_Conflicts.Contains(l)));
            // Copies each conflict flag back onto the matching entry. First relies on the line
            // above having added every conflict from the other state.
            mergeState.m_Conflicts.ForEach(c => m_Conflicts.First(cc => cc == c).Conflict = c.Conflict);
        }

        internal void Add(MergeStateInfo info, string elementName, bool checkElementOnly)
        {
            bool wasChanged = checkElementOnly ?
                ElementWasChanged(elementName) :
                ElementOrParentWasChanged(elementName);

            if (wasChanged)
            {
                AddConflict(info);
            }
            else
                AddLog(info);
        }

        internal void AddLog(MergeStateInfo info) => m_Log.Add(info);

        /// <summary>
        /// A conflict is added to the log as well, so Log lists it alongside ordinary entries.
        /// </summary>
        internal void AddConflict(MergeStateInfo info)
        {
            info.Conflict = true;
            m_Conflicts.Add(info);
            AddLog(info);
        }

        /// <summary>
        /// The lists are copied but the entries in them are not. The copy starts with an empty
        /// m_UserResolvedConflicts and an unchanged path.
        /// </summary>
        public MergeState Clone()
        {
            return new MergeState
            {
                m_Conflicts = new List<MergeStateInfo>(m_Conflicts),
                m_Log = new List<MergeStateInfo>(m_Log),
                m_PathList = new List<string>(m_PathList),
                m_Path = m_Path
            };
        }

        internal void ResolveConflicts(string fileName, IReadOnlyList<string> resolveIDs)
        {
            // The call fails if any requested ID already appears in m_UserResolvedConflicts.
            var alreadyResolved = m_UserResolvedConflicts.Where(r => resolveIDs.Any(nr => nr.Equals(r))).ToList();
            if (alreadyResolved.Count > 0)
            {
                var resolvedIDs = string.Join(", ", alreadyResolved);
                throw new Exception(fileName + ": Trying to resolve a conflict that was already resolved by another AndroidProjectFilesModifier. Element IDs that were already resolved: " + resolvedIDs);
            }

            // Each ID must match a still-unresolved conflict through MatchesID. Marking stops at
            // the first unmatched ID, leaving earlier ones resolved. A repeated ID fails once its
            // only matching conflict has been resolved.
            foreach (var resolveElementId in resolveIDs)
            {
                var conflict = Conflicts.FirstOrDefault(c => c.MatchesID(resolveElementId));
                if (conflict == null)
                    throw new Exception(fileName + ": Trying to resolve a conflict on an element that does not have a conflict. Element ID: " + resolveElementId);

                conflict.Resolved = true;
                m_UserResolvedConflicts.Add(resolveElementId);
            }
        }
    }

    abstract class MergeStateInfo
    {
        internal uint ElementId { get; }
        internal MergeStateInfoEvent Event { get; }
        internal string Path { get; }
        internal bool Conflict { get; set; } = false;
        internal bool Resolved { get; set; } = false;

        internal abstract string GenerateLogMessage();

        internal MergeStateInfo(uint elementId, string path, MergeStateInfoEvent infoEvent)
        {
            ElementId = elementId;
            Event = infoEvent;
            Path = path;
        }

        internal virtual bool MatchesID(string elementID)
        {
            // Plain element entries match the decimal form of their ID, e.g. 42 matches "42".
            return ElementId.ToString().Equals(elementID);
        }
    }
}
