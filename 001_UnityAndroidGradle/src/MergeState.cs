/*
 * Tracks the current position inside the element tree while a merge walks it, as a stack of unique
 * element names joined with ':'. It also records every change (the log) and every conflict.
 * Callers push and pop names with EnterElement and ExitElement around each child. They query the
 * log by path to decide whether an element or one of its ancestors was already touched. Cloning
 * and merging copy references to the same MergeStateInfo objects, so Conflict and Resolved flags
 * set through one state are seen by the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle
{
    internal class MergeState
    {
        /// <summary>
        /// Cached join of m_PathList, rebuilt by EnterElement and ExitElement.
        /// </summary>
        string m_Path = string.Empty;

        // The names of the current elements we are currently in
        List<string> m_PathList = new List<string>();

        List<MergeStateInfo> m_Log = new List<MergeStateInfo>();
        List<MergeStateInfo> m_Conflicts = new List<MergeStateInfo>();

        // Conflicts already resolved by a modifier; resolving one of them again is an error.
        List<uint> m_UserResolvedConflicts = new List<uint>();
        
        internal IReadOnlyList<MergeStateInfo> Log => m_Log;
        /// <summary>
        /// Leaves out resolved conflicts and builds a new list on every read.
        /// </summary>
        internal IReadOnlyList<MergeStateInfo> Conflicts => m_Conflicts.Where(c => !c.Resolved).ToList();
        
        
        const string k_PathSeparator = ":";

        // Calculate the path representing our states
        internal string GetPath() => string.Join(k_PathSeparator, m_PathList);

        // If we are at a blockElement, this is the path of our children
        internal string GetPath(BaseElement element)
        {
            // Example: at path a:b, an element whose unique name is X gives a:b:X.
            return m_Path + k_PathSeparator + element.GetUniqueName();
        }

        // Add the new element to our path
        internal void EnterElement(BaseElement element)
        {
            m_PathList.Add(element.GetUniqueName());
            m_Path = string.Join(k_PathSeparator, m_PathList);
        }

        // Remove last element from our path
        internal void ExitElement()
        {
            // Popping an empty path is ignored.
            if (m_PathList.Count > 0)
                m_PathList.RemoveAt(m_PathList.Count - 1);

            m_Path = string.Join(k_PathSeparator, m_PathList);
        }

        // Figure out whether we are in a state where this element or one of our parents was edited
        // What this mean is that `m_Log` contains the path to this element or one of the elements in our m_PathList
        internal bool ElementOrParentWasChanged(BaseElement element = null)
        {
            // If we know which element we are going to investigate, we check that first
            if (element != null)
            {
                if (Log.Any(l => l.Path.Equals(GetPath(element))))
                    return true;
            }

            // If not, we check if any of our parent elements were altered
            for (int i = m_PathList.Count - 1; i >= 0; i--)
            {
                // An ancestor counts as changed when any logged path contains its name.
                if (Log.Any(l => l.Path.Contains(m_PathList[i])))
                    return true;
            }

            return false;
        }

        internal bool ElementWasChanged(BaseElement element = null)
        {
            // If we do not have anything in our path, we cannot even make this high level check
            if (m_PathList.Count == 0)
                return false;

            // If we have an element, we want to check this first, before the parents
            if (element != null)
            {
                if (Log.Any(l => l.Path.Equals(GetPath(element))))
                    return true;
            }

            // If not, we check if any of our parent elements were added or removed
            for (int i = m_PathList.Count - 1; i >= 0; i--)
            {
                // Here an ancestor counts only when a logged path ends with its name and the event
                // is not Modifying, so changes inside it do not count.
                if (Log.Any(l => l.Path.EndsWith(m_PathList[i]) && l.Event != MergeStateInfoEvent.Modifying))
                    return true;
            }
            return false;
        }

        internal void AddLog(MergeStateInfo info) => m_Log.Add(info);

        internal void AddConflict(MergeStateInfo info)
        {
            // Conflicts are also written to the log, so they appear in both Log and Conflicts.
            info.Conflict = true;
            m_Conflicts.Add(info);
            AddLog(info);
        }

        internal void MergeLogs(MergeState mergeState)
        {
            // MergeStateInfo has no Equals override, so Contains compares references, and entries
            // copied in by Clone are skipped.
            m_Log.AddRange(mergeState.Log.Where(l => !m_Log.Contains(l)));
            // All of the other state's conflicts are taken over, resolved or not.
            m_Conflicts.AddRange(mergeState.m_Conflicts.Where(l => !m_Conflicts.Contains(l)));

            // Update conflict state from module
            mergeState.m_Conflicts.ForEach(c => m_Conflicts.First(cc => cc == c).Conflict = c.Conflict);
        }

        /// <summary>
        /// Copies the lists but not the MergeStateInfo objects in them, so changing an entry's
        /// flags through the clone also changes the original's.
        /// </summary>
        public MergeState Clone()
        {
            return new MergeState()
            {
                m_Conflicts = new List<MergeStateInfo>(m_Conflicts),
                m_Log = new List<MergeStateInfo>(m_Log),
                m_PathList = new List<string>(m_PathList),
                m_Path = m_Path
            };
        }

        /// <summary>
        /// Marks the listed conflicts as resolved, by element ID. It throws if any ID is in
        /// m_UserResolvedConflicts, or if an ID has no unresolved conflict. An ID listed twice
        /// therefore fails on its second occurrence. Conflicts resolved before a throw stay
        /// resolved.
        /// </summary>
        internal void ResolveConflicts(string fileName, IReadOnlyList<uint> resolveIDs)
        {
            //Check if a resolveElementId exists in m_UserResolvedConflicts
            List<uint> conflictAlreadyResolved = m_UserResolvedConflicts.Where(r => resolveIDs.Any(nr => nr == r)).ToList();
            if (conflictAlreadyResolved.Count > 0)
            {
                string resolveIDString = string.Join(", ", conflictAlreadyResolved);
                throw new Exception($"{fileName}: Trying to resolve a conflict that was already resolved by another AndroidProjectFilesModifier. Element IDs that were already resolved: {resolveIDString}");
            }
            
            // Check if a ElementIdsToResolve exists
            foreach (uint resolveElementId in resolveIDs)
            {
                MergeStateInfo conflict = Conflicts.FirstOrDefault(c => c.ElementId == resolveElementId);
                if (conflict == null)
                    throw new Exception($"{fileName}: Trying to resolve a conflict on an element that does not have a conflict. Element ID: {resolveElementId}");
                conflict.Resolved = true;
                m_UserResolvedConflicts.Add(resolveElementId);
            }
        }
    }
}
