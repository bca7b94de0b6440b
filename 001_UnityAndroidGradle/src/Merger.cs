/*
 * Merges a modified element tree into a base tree in place, pairing nodes by ID and checking that
 * their names match. MergeElements handles one block: it first checks for dependency changes, then
 * does one of three things: replaces the base's raw string with the mods' one, merges the children
 * through MergeChildren, or removes the base. MergeChildren runs MergeCustomElements, which sorts
 * children into removed, added and common sets, and then walks the default elements. Properties go
 * through MergeProperty and MergeAddedRemoved, and nested blocks recurse into MergeElements. Each
 * step writes entries to a MergeState clone and hands them back to its caller's state with
 * MergeLogs; an entry becomes a conflict instead of a log when the state reports the element, or
 * its parent, as already changed.
 */
using System;
using System.Linq;

namespace Unity.Android.Gradle
{
    internal static class Merger
    {
        /// <summary>
        /// Returns baseBlock itself, mutated; mods is only read. Throws ArgumentException when the
        /// two blocks differ in ID or name. A base tree and a clone of it pass this check because
        /// cloning keeps IDs.
        /// </summary>
        internal static T MergeElements<T>(T baseBlock, T mods, MergeState mergeState) where T : BaseBlock
        {
            var innerMergeState = mergeState.Clone();
            if(!(baseBlock.GetID() == mods.GetID())) throw new ArgumentException($"Unable to merge two {baseBlock.GetName()} blocks with different base");
            if (baseBlock.GetName() != mods.GetName()) throw new ArgumentException($"Unable to merge two blocks with different names." +
                    $"Trying to merge blocks with names {baseBlock.GetName()} and {mods.GetName()}");
            
            // Block is empty, nothing to merge
            if (baseBlock.IsEmpty() && mods.IsEmpty())
            {
                // Two empty blocks need no merge; a differing version only shows that one side was
                // touched, which is logged as a removal.
                if (baseBlock.GetVersion() != mods.GetVersion())
                {
                    innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Removing, baseBlock, mods));
                }
                mergeState.MergeLogs(innerMergeState);
                return baseBlock;
            }
            
            // Entered only after the empty case has returned, so every later return must call
            // ExitElement first, as both later return paths do.
            mergeState.EnterElement(baseBlock);
            
            // A conflict is raised here only when the state reports this element itself as
            // changed, not its parent.
            if (CheckDependenciesChanged(baseBlock, mods))
            {
                if (mergeState.ElementWasChanged())
                    innerMergeState.AddConflict(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Modifying, baseBlock, mods));
                else
                    innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Modifying, baseBlock, mods));
                // Adds mods' dependency IDs to base's own list, and IDs already listed are
                // skipped, so base [3] with mods [3, 5] ends as [3, 5]. Each ID must resolve to a
                // sibling under base's parent, otherwise ArgumentException is thrown.
                baseBlock.AddElementDependencies(mods.GetElementDependenciesIDs());
            }

            // && binds tighter than ||, so this holds when one side carries a raw string and the
            // other side is non-empty; a raw value meets either another raw value or structured
            // content.
            if (!baseBlock.IsEmpty() && mods.RawValue != null ||
                !mods.IsEmpty() && baseBlock.RawValue != null)
            {
                // Both elements have string inside
                if (baseBlock.RawValue == mods.RawValue)
                {
                    // String value match
                    if (baseBlock.GetVersion() != mods.GetVersion())
                    {
                        // The same text with different versions means the value was rewritten to
                        // an identical one, so it is only logged.
                        innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Rewriting, baseBlock, mods));
                    }
                    mergeState.ExitElement();
                    mergeState.MergeLogs(innerMergeState);
                    return baseBlock;
                }
                // String values don' match use mods raw string value.
                if (mergeState.ElementOrParentWasChanged())
                    innerMergeState.AddConflict(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Rewriting, baseBlock, mods));
                else
                    innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Rewriting, baseBlock, mods));
                // Mods' raw string wins and replaces base's content whether a conflict or a log
                // was recorded.
                GradleUtils.CopyBlock(mods, baseBlock);
            }
                
            else if (mods.RawValue != null && baseBlock.IsEmpty())
            {
                // Mods element has a string value and base element is empty, add new element as copy of mods
                if (mergeState.ElementOrParentWasChanged())
                    innerMergeState.AddConflict(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Adding, baseBlock, mods));
                else
                    innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Adding, baseBlock, mods));
                // Base is empty, so the mods block with its raw value is copied in; this is a
                // conflict if base or a parent was already changed.
                GradleUtils.CopyBlock(mods, baseBlock);
            }
                
            else if (!mods.IsEmpty())
            {
                // Mods block is not empty, any children will be merged on base, base block keeps added version
                // mods can have different version *if* any of its children were changed (but aren't changed themselves)
                var childrenInnerMergeState = mergeState.Clone();
                // Mods holds structured children without a raw string; they are merged into base's
                // children using a state clone taken after EnterElement.
                MergeChildren(baseBlock, mods, childrenInnerMergeState);
                innerMergeState.MergeLogs(childrenInnerMergeState);
            }
            else if (mods.IsEmpty())
            {
                // If mods element is empty and it isn't a remove function then it was set as empty using SetRaw("")
                if(mergeState.ElementOrParentWasChanged())
                    innerMergeState.AddConflict(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Removing, baseBlock, mods));
                else
                    innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Removing, baseBlock, mods));
                // Mods ended empty while base still has content, so base is taken out of the tree
                // via Remove.
                baseBlock.Remove();
            }
            else if (baseBlock.GetVersion() != mods.GetVersion())
            {
                // Versions don't match element was modified in some way
                innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(), MergeStateInfoEvent.Modifying, baseBlock, mods));
            }
            
            mergeState.ExitElement();
            mergeState.MergeLogs(innerMergeState);
            return baseBlock;
        }

        /// <summary>
        /// Merges the children listed in Elements first, then pairs each default element with the
        /// mods' DefaultElements entry of the same ID. First throws InvalidOperationException when
        /// mods lacks that ID, and a pair of different kinds gives a null mod after the as cast.
        /// </summary>
        private static void MergeChildren(BaseBlock baseBlock, BaseBlock mods, MergeState mergeState)
        {
            var innerMergeState = mergeState.Clone();
            MergeCustomElements(baseBlock, mods, innerMergeState);
            foreach (var defaultElement in baseBlock.DefaultElements)
            {
                var childrenInnerMergeState = mergeState.Clone();
                if (defaultElement is BaseProperty baseProperty)
                {
                    var mod = mods.DefaultElements.First(modsEl => modsEl.GetID() == defaultElement.GetID()) as BaseProperty;
                    MergeProperty(baseProperty, mod, childrenInnerMergeState);
                }
                else if (defaultElement is BaseBlock innerBlock)
                {
                    var mod = mods.DefaultElements.First(modsEl => modsEl.GetID() == defaultElement.GetID()) as BaseBlock;
                    MergeElements(innerBlock, mod, childrenInnerMergeState);
                }
                // Entries are gathered per child, then handed to the caller all at once at the
                // end.
                innerMergeState.MergeLogs(childrenInnerMergeState);
            }
            mergeState.MergeLogs(innerMergeState);
        }

        /// <summary>
        /// Merges one property pair into baseProperty in place. MergeAddedRemoved settles the cases
        /// where a side is empty. Otherwise, equal raw text leads only to dependency and version
        /// checks, and different text copies mod's value over base's.
        /// </summary>
        private static void MergeProperty(BaseProperty baseProperty, BaseProperty mod, MergeState mergeState)
        {
            var innerMergeState = mergeState.Clone();
            // One of them are null, just return baseProperty
            if (MergeAddedRemoved(out BaseProperty mergedElement, baseProperty, mod, innerMergeState))
            {
                // Base is removed first. For an addition it is then refilled from the clone of
                // mod; when both sides were empty, mergedElement is null and only the removal
                // happens.
                baseProperty.Remove();
                if (mergedElement != null && !mergedElement.IsEmpty()) 
                    GradleUtils.CopyPropertyValue(mergedElement, baseProperty);
                mergeState.MergeLogs(innerMergeState);
                return;
            }
            // Reached only when MergeAddedRemoved found neither side empty.
            if (!(baseProperty.GetID() == mod.GetID())) throw new ArgumentException($"Unable to merge two {baseProperty.GetName()} properties with different base");
            if (baseProperty.GetName() != mod.GetName()) throw new ArgumentException($"Unable to merge two properties with different names." +
                    $"Trying to merge properties with names {baseProperty.GetName()} and {mod.GetName()}");

            // Raw text equality picks the path: "true" against "true" only looks at dependencies
            // and versions, while "true" against "false" copies the new value.
            var equals = baseProperty.GetRaw().Equals(mod.GetRaw());

            // Properties are equal modify only dependencies
            if (equals)
            {
                if (CheckDependenciesChanged(baseProperty, mod))
                {
                    if (mergeState.ElementWasChanged(mod))
                        innerMergeState.AddConflict(new PropertyMergeInfo(mergeState.GetPath(mod), MergeStateInfoEvent.Modifying, baseProperty, mod));
                    else
                        innerMergeState.AddLog(new PropertyMergeInfo(mergeState.GetPath(mod), MergeStateInfoEvent.Modifying, baseProperty, mod));
                    baseProperty.AddElementDependencies(mod.GetElementDependenciesIDs());
                }
                else if (baseProperty.GetVersion() != mod.GetVersion())
                {
                    // Same value and same dependencies but a different version means the property
                    // was set again to the same value; this is logged and nothing is copied.
                    innerMergeState.AddLog(new PropertyMergeInfo(mergeState.GetPath(mod), MergeStateInfoEvent.Modifying, baseProperty, mod));
                }
                mergeState.MergeLogs(innerMergeState);
                return;
            }
            
            // Modified property is directly attached to base element that was changed => conflict
            if (mergeState.ElementWasChanged(baseProperty))
                innerMergeState.AddConflict(new PropertyMergeInfo(mergeState.GetPath(baseProperty), MergeStateInfoEvent.Modifying, baseProperty, mod));
            else
                innerMergeState.AddLog(new PropertyMergeInfo(mergeState.GetPath(baseProperty), MergeStateInfoEvent.Modifying, baseProperty, mod));
            // The entry above is built before this copy, so PropertyMergeInfo captures base's old
            // value; building it after the copy would record the new value as both old and new.
            GradleUtils.CopyPropertyValue(mod, baseProperty);
            mergeState.MergeLogs(innerMergeState);
        }

        /// <summary>
        /// Returns true for the empty cases, with mergedElement set to null when both sides are
        /// empty, to a clone of mods for an addition, or to a clone of the removed base for a
        /// removal. Returns false when both sides have content and the caller must merge them.
        /// </summary>
        private static bool MergeAddedRemoved<T>(out T mergedElement, T baseElement, T mods, MergeState mergeState) where T : BaseElement
        {
            var innerMergeState = mergeState.Clone();
            mergedElement = null;
            if (baseElement.IsEmpty() && mods.IsEmpty())
            {
                return true;
            }
            if (baseElement.IsEmpty())
            {
                if (mergeState.ElementOrParentWasChanged(baseElement))
                    mergeState.AddConflict(new ElementMergeInfo(mergeState.GetPath(baseElement), MergeStateInfoEvent.Adding, baseElement, mods));
                else
                    mergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(mods), MergeStateInfoEvent.Adding, baseElement, mods));
                // New element was added in mod, return copy of the mod
                mergedElement = (T) mods.Clone();
                return true;
            }
            if (mods.IsEmpty())
            {
                if (mergeState.ElementOrParentWasChanged(baseElement))
                    innerMergeState.AddConflict(new ElementMergeInfo(mergeState.GetPath(baseElement), MergeStateInfoEvent.Removing, baseElement, mods));
                else
                    innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(baseElement), MergeStateInfoEvent.Removing, baseElement, mods));
                // Base is removed before it is cloned, so the returned clone reflects the state
                // after removal.
                baseElement.Remove();
                mergedElement = (T) baseElement.Clone();
                mergeState.MergeLogs(innerMergeState);
                return true;
            }

            mergeState.MergeLogs(innerMergeState);
            return false;
        }

        /// <summary>
        /// Reconciles base's Elements with mods' by ID. For example, base IDs {1, 2, 3} and mods
        /// {2, 3, 4} give removed {1}, added {4} and modified {2, 3}. All three lists are built
        /// with ToList before any change, so the removals and additions below don't alter the sets
        /// being iterated.
        /// </summary>
        private static void MergeCustomElements(BaseBlock baseElement, BaseBlock mods, MergeState mergeState)
        {
            var innerMergeState = mergeState.Clone();
            var removedElements = baseElement.Elements
                .Where(el => mods.Elements
                        .All(modsEl => el.GetID() != modsEl.GetID()))
                .ToList();

            var addedElements = mods.Elements
                .Where(modsEl => baseElement.Elements
                    .All(el => modsEl.GetID() != el.GetID()))
                .ToList();
            
            var modifiedElements = baseElement.Elements
                .Where(el =>
                    mods.Elements.Any(modsEl => el.GetID() == modsEl.GetID()))
                .ToList();

            foreach (var element in removedElements)
            {
                if (mergeState.ElementOrParentWasChanged(element))
                    innerMergeState.AddConflict(new ElementMergeInfo(mergeState.GetPath(element), MergeStateInfoEvent.Removing, element, null));
                else
                    innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(element), MergeStateInfoEvent.Removing, element, null));

                baseElement.RemoveElement(element.GetID());
            }

            foreach (var element in addedElements)
            {
                // Additions are always logged and never raised as conflicts. The clone keeps the
                // mods element's ID, so later merges can still pair it.
                innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(element), MergeStateInfoEvent.Adding, element, null));
                baseElement.AddElement(element.Clone());
            }

            // Common children are dispatched by type: properties, nested blocks, or plain Element
            // values compared by raw text and dependencies.
            foreach (var element in modifiedElements)
            {
                var childrenInnerMergeState = mergeState.Clone();
                if (element is BaseProperty baseElementProperty)
                {
                    var mod = mods.Elements.First(modsEl => modsEl.GetID() == element.GetID()) as BaseProperty;
                    MergeProperty(baseElementProperty, mod, childrenInnerMergeState);
                }
                else if (element is BaseBlock innerBlock)
                {
                    var mod = mods.Elements.First(modsEl => modsEl.GetID() == element.GetID()) as BaseBlock;
                    MergeElements(innerBlock, mod, mergeState);
                }
                else if (element is Element baseCustomElement)
                {
                    var modCustomElement = mods.Elements.First(modsEl => modsEl.GetID() == element.GetID()) as Element;
                    // A mods element with the same ID but another type makes the as cast null,
                    // which is turned into an exception here.
                    if(modCustomElement == null) throw new Exception($"Error when merging elements. Modified element with ID: {element.GetID()} is not of type {typeof(Element).Name}.");
                    if (baseCustomElement.GetRaw() != modCustomElement.GetRaw() || CheckDependenciesChanged(baseCustomElement, modCustomElement))
                    {
                        if (mergeState.ElementWasChanged(baseCustomElement))
                            childrenInnerMergeState.AddConflict(new ElementMergeInfo(mergeState.GetPath(baseCustomElement), MergeStateInfoEvent.Modifying, baseCustomElement, modCustomElement));
                        else
                            childrenInnerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(baseCustomElement), MergeStateInfoEvent.Modifying, baseCustomElement, modCustomElement));
                        GradleUtils.CopyElement(modCustomElement, baseCustomElement);
                    }
                    else if (baseCustomElement.GetVersion() != modCustomElement.GetVersion())
                    {
                        // Same text and dependencies with a different version is logged without
                        // copying anything.
                        innerMergeState.AddLog(new ElementMergeInfo(mergeState.GetPath(modCustomElement), MergeStateInfoEvent.Modifying, baseCustomElement, modCustomElement));
                    }
                } 
                innerMergeState.MergeLogs(childrenInnerMergeState);
            }
            
            mergeState.MergeLogs(innerMergeState);
        }

        /// <summary>
        /// Returns false when either side is empty. Otherwise it compares counts and membership:
        /// base [3, 5] against mods [5, 3] is unchanged, against [3, 7] changed because 5 is
        /// missing, and against [3, 5, 7] changed by count.
        /// </summary>
        private static bool CheckDependenciesChanged(BaseElement baseElement, BaseElement mods)
        {
            if (baseElement.IsEmpty() || mods.IsEmpty()) return false;
            
            return baseElement.GetElementDependenciesIDs().Count != mods.GetElementDependenciesIDs().Count ||
            baseElement.GetElementDependenciesIDs()
                .Any(d => 
                    !mods.GetElementDependenciesIDs()
                        .Contains(d));
        }
    }
}
