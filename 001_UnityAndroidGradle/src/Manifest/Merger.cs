/*
 * Merges a modified manifest element tree into a base tree in place. For each element it handles
 * inclusion flags, then merges attributes, then custom children, then any type-specific merge
 * operator looked up by element name. The list overload pairs children by ID and calls back into
 * the per-element overload, which recurses through the tree. Every step works on a clone of the
 * shared MergeState and folds its entries back with MergeLogs, so additions, removals and changes
 * are logged, or flagged as conflicts when an earlier entry already touched the same element,
 * ancestor or attribute. EnterElement and ExitElement must bracket the recursive steps so that
 * entry paths name the element being merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle.Manifest
{
    static class Merger
    {
        // Merges two base elements by mods. If baseElement.IsIncluded == false then a clone of mods would be returned
        internal static T MergeElements<T>(T baseElement, T mods, MergeState mergeState)
            where T : BaseElement
        {
            // log is cloned before EnterElement, so removal entries it holds carry the parent's
            // path. It also gathers the result of each sub-step before anything reaches
            // mergeState.
            MergeState log = mergeState.Clone();

            if (!baseElement.IsIncluded && !mods.IsIncluded) //If both are not included, return the base element unchanged
                return baseElement;

            // Base absent but mods present: the element becomes a clone of mods. Its entry goes
            // straight into mergeState, because no sub-step results are collected in this case.
            if (!baseElement.IsIncluded) //If only base is not included, return a clone of mods
            {
                baseElement = (T)mods.Clone();
                if (mergeState.ElementWasChanged(baseElement.GetUniqueName()))
                    mergeState.AddConflict(new ElementMergeInfo(baseElement.GetID(), mergeState.GetPath(baseElement.GetUniqueName()), MergeStateInfoEvent.Adding));
                else
                    mergeState.AddLog(new ElementMergeInfo(baseElement.GetID(), mergeState.GetPath(baseElement.GetUniqueName()), MergeStateInfoEvent.Adding));
                return baseElement;
            }

            if (!mods.IsIncluded) //If only mods is not included, remove the base element
            {
                // A removal counts as a conflict when an entry was already logged at this
                // element's own path, such as an attribute change from an earlier merge.
                if (mergeState.ElementWasChanged(baseElement.GetUniqueName())) // using baseElement name since mods element has been removed.
                    log.AddConflict(new ElementMergeInfo(baseElement.GetID(), mergeState.GetPath(baseElement.GetUniqueName()), MergeStateInfoEvent.Removing));
                else
                    log.AddLog(new ElementMergeInfo(baseElement.GetID(), mergeState.GetPath(baseElement.GetUniqueName()), MergeStateInfoEvent.Removing));
                // The entry is recorded before Remove is called, and the same instance is still
                // returned to the caller.
                baseElement.Remove();
                mergeState.MergeLogs(log);
                return baseElement;
            }

            // Both elements must share an ID and a name; the two checks below throw otherwise.
            if (baseElement.GetID() != mods.GetID())
                throw new ArgumentException("Unable to merge two " + baseElement.GetName() + " elements with different base");

            if (baseElement.GetName() != mods.GetName())
                throw new ArgumentException("Unable to merge two elements with different names." + "Trying to merge elements with names " + baseElement.GetUniqueName() + " and " + mods.GetUniqueName());

            // Pushes this element's unique name so that sub-steps log paths under it. ExitElement
            // further down must pop it, or later siblings would be logged under this element's
            // path.
            mergeState.EnterElement(baseElement);
            // Each sub-step clones mergeState, which holds only entries from before this element
            // was entered. Sub-step results collect in log and reach mergeState only at the end.
            var newLog = mergeState.Clone();
            MergeAttributes(baseElement, mods, newLog);
            log.MergeLogs(newLog);

            newLog = mergeState.Clone();
            MergeElements(baseElement.CustomElements, mods.CustomElements, newLog);
            log.MergeLogs(newLog);

            // When an operator exists for this element name it merges the remaining typed parts.
            // When none exists, this step is skipped.
            var mergeable = OperatorFactory.GetOperator<IMergeable>(baseElement.GetName());
            if (mergeable != null)
            {
                newLog = mergeState.Clone();
                mergeable.Merge(baseElement, mods, newLog);

                log.MergeLogs(newLog);
            }

            mergeState.ExitElement();
            mergeState.MergeLogs(log);
            return baseElement;
        }

        // Merges two ElementsLists. At the end of the merge, baseElements will now contain all the elements from mods + (baseElements - Elements removed in mods)
        // In addition, mergeState will be updated with warnings/errors based on the merge that took place
        internal static ElementsList<T> MergeElements<T>(ElementsList<T> baseElements, ElementsList<T> mods, MergeState mergeState)
            where T : BaseElement
        {
            MergeState log = mergeState.Clone();

            // ToDictionary throws ArgumentException if two entries in one list share an ID, so IDs
            // must be unique within each list.
            Dictionary<uint, T> baseElementsDict = baseElements.ToDictionary(item => item.GetID(), item => item);
            Dictionary<uint, T> modsElementsDict = mods.ToDictionary(item => item.GetID(), item => item);

            // IDs that are in base but missing from mods count as removals. For example, base
            // {1,2,3} and mods {1,3} remove 2.
            List<uint> removedBaseElementsIDs = baseElementsDict.Keys.Except(modsElementsDict.Keys).ToList();
            foreach (var id in removedBaseElementsIDs)
            {
                var elementName = baseElements.First(el => el.GetID() == id).GetUniqueName();

                // Removal uses the wider check: it is also a conflict when a non-attribute entry
                // was logged for an ancestor on the current path.
                if (mergeState.ElementOrParentWasChanged(elementName))
                    log.AddConflict(new ElementMergeInfo(id, mergeState.GetPath(elementName), MergeStateInfoEvent.Removing));
                else
                    log.AddLog(new ElementMergeInfo(id, mergeState.GetPath(elementName), MergeStateInfoEvent.Removing));

                baseElementsDict.Remove(id);
                modsElementsDict.Remove(id);
                baseElements.RemoveElement(id);
            }

            foreach (var item in modsElementsDict)
            {
                T existing;
                // Included entries already present in base are merged recursively. Everything
                // else, including excluded entries, is appended to baseElements, but only included
                // ones are logged as Adding.
                if (item.Value.IsIncluded && baseElementsDict.TryGetValue(item.Key, out existing))
                {
                    var newLog = mergeState.Clone();
                    MergeElements(baseElementsDict[item.Value.GetID()], item.Value, newLog);
                    log.MergeLogs(newLog);
                }
                else
                {
                    baseElements.AddElement(item.Value);
                    if (item.Value.IsIncluded)
                    {
                        if (mergeState.ElementWasChanged(item.Value.GetUniqueName()))
                            log.AddConflict(new ElementMergeInfo(item.Key, mergeState.GetPath(baseElements.First(el => el.GetID() == item.Key).GetUniqueName()), MergeStateInfoEvent.Adding));
                        else
                            log.AddLog(new ElementMergeInfo(item.Value.GetID(), mergeState.GetPath(item.Value.GetUniqueName()), MergeStateInfoEvent.Adding));
                    }
                }
            }
            mergeState.MergeLogs(log);
            return baseElements;
        }

        /// <summary>
        /// Default attributes are compared slot by slot under the same key in both elements. Custom
        /// attributes are added, changed or dropped to match mods. Each change goes through
        /// log.Add, so it becomes a conflict when the same attribute or path was already logged.
        /// </summary>
        private static void MergeAttributes(BaseElement baseElement, BaseElement mods, MergeState mergeState)
        {
            MergeState log = mergeState.Clone();

            // Computed before any change, so that custom attributes copied in from mods below are
            // never treated as removed.
            var removedAttributes = baseElement.CustomAttributes.Keys.Except(mods.CustomAttributes.Keys).ToList();
            foreach (var modsAttr in mods.DefaultAttributes)
            {
                var mod = modsAttr.Value;
                var @base = baseElement.DefaultAttributes[modsAttr.Key];

                // Both unset with equal versions means no change. Both unset with different
                // versions falls through to the Adding branch below, with a null new value.
                if (@base.Value == null && mod.Value == null && @base.Version == mod.Version)
                {
                    // both attribute doesn't exist, we don't need to do anything
                }
                else if (@base.Value != null)
                {
                    if (@base.Value.Equals(mod.Value) && @base.Version == mod.Version) continue;

                    // A null value in mods turns the change into a removal. For example, base
                    // "true" and mods null logs Removing with previous value "true".
                    var infoEvent = mod.Value == null ? MergeStateInfoEvent.Removing : MergeStateInfoEvent.Modifying;
                    var attrMergeInfo = new AttributeMergeInfo(baseElement.GetID(), mergeState.GetPath(), infoEvent, modsAttr.Key, @base.Value, mod.Value);

                    baseElement.DefaultAttributes[modsAttr.Key].UpdateValue(mod.Value);
                    // Passing false selects the element-or-ancestor check, so changing an
                    // attribute inside an element that an earlier merge added or removed becomes a
                    // conflict.
                    log.Add(attrMergeInfo, modsAttr.Key, false);
                }
                else
                {
                    var attrMergeInfo = new AttributeMergeInfo(baseElement.GetID(), mergeState.GetPath(), MergeStateInfoEvent.Adding, modsAttr.Key, null, mod.Value);

                    baseElement.DefaultAttributes[modsAttr.Key].UpdateValue(mod.Value);
                    // Passing true limits the check to this attribute's own earlier entries and
                    // this element's path, ignoring ancestors.
                    log.Add(attrMergeInfo, modsAttr.Key, true);
                }
            }

            foreach (var modAttr in mods.CustomAttributes)
            {
                var mod = modAttr.Value;
                BaseAttribute baseAttr;
                if (baseElement.CustomAttributes.TryGetValue(modAttr.Key, out baseAttr))
                {
                    // Same value and same version in both means nothing changed, so no entry is
                    // written.
                    if (baseAttr.Value.Equals(mod.Value) && baseAttr.Version == mod.Version) continue;

                    var infoEvent = mod.Value == null ? MergeStateInfoEvent.Removing : MergeStateInfoEvent.Modifying;
                    var attrMergeInfo = new AttributeMergeInfo(baseElement.GetID(), mergeState.GetPath(), infoEvent, modAttr.Key, baseAttr.Value, mod.Value);

                    baseElement.CustomAttributes[modAttr.Key].UpdateValue(mod.Value);
                    log.Add(attrMergeInfo, modAttr.Key, false);
                }
                else
                {
                    var attrMergeInfo = new AttributeMergeInfo(baseElement.GetID(), mergeState.GetPath(), MergeStateInfoEvent.Adding, modAttr.Key, null, mod.Value);

                    baseElement.CustomAttributes.Add(modAttr.Key, modAttr.Value);
                    log.Add(attrMergeInfo, modAttr.Key, false);
                }
            }

            // Custom attributes that exist in base but not in mods are dropped last, and their old
            // value is logged.
            foreach (var atr in removedAttributes)
            {
                var oldValue = baseElement.CustomAttributes[atr].Value;
                var attrMergeInfo = new AttributeMergeInfo(baseElement.GetID(), mergeState.GetPath(), MergeStateInfoEvent.Removing, atr, oldValue, null);

                baseElement.CustomAttributes.Remove(atr);
                log.Add(attrMergeInfo, atr, false);
            }
            mergeState.MergeLogs(log);
        }
    }
}
