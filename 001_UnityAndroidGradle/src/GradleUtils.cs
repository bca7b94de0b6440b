/*
 * Static helpers that copy one build-file block into another, check parent and dependency links
 * for cycles, order a block's children so that dependencies come first, render raw block text, and
 * turn property values and raw text into C# source text. CopyBlock clears the destination and
 * copies the content, either as raw text or element by element matched by ID. It then copies
 * dependency IDs in a second pass, which needs the matching children to exist already.
 * ValidateRelationship and CheckDependenciesLoop throw ArgumentException before a link that would
 * close a cycle is made. GenerateRawValue relies on ArrangeElements for ordering, and
 * GetRawValueBlock relies on StringToLiteral for escaping.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle
{
    internal static class GradleUtils
    {
        /// <summary>
        /// The pattern match fails for a null element as well as for a wrong type, so both cases
        /// throw an ArgumentException that names the target type.
        /// </summary>
        internal static T CastElement<T>(BaseElement element)
            where T : BaseElement
        {
            if (!(element is T memberBlock))
                throw new System.ArgumentException($"Element cannot be cast to {typeof(T)}.");
            return memberBlock;
        }

        internal static void CopyBlock(BaseBlock source, BaseBlock destination)
        {
            if (destination == null)
                throw new System.ArgumentNullException(nameof(destination), "Destination block cannot be null when copying block.");
            if (source == null)
                throw new System.ArgumentNullException(nameof(source), "Source block cannot be null when copying block.");

            // Clearing first means nothing from the destination's earlier content survives,
            // whichever of the two copy paths runs next.
            destination.Clear();
            // In most cases, blocks will be populated with raw values and not the actual elements contained in it.
            // In this case, copying an element will lead to the loss of the original formatting and any plugin added lines.
            // Therefore, it is safe to directly copy the raw value only.
            if (source.RawValue != null)
                destination.SetRaw(source.GetRaw());
            else
                CopyBlockRecursively(source,destination);

            //Copy dependencies
            CopyDependenciesRecursively(source, destination);
        }

        /// <summary>
        /// Walks only the source's non-empty elements, none for a raw source, and finds each
        /// counterpart in the destination by ID, so it must run after the content copy has created
        /// those counterparts. Child blocks and properties are searched among all destination
        /// elements. A missing counterpart throws.
        /// </summary>
        private static void CopyDependenciesRecursively(BaseBlock source, BaseBlock destination)
        {
            // The block's own dependency IDs are added before descending into its children.
            destination.AddElementDependencies(source.GetElementDependenciesIDs());
            // A raw block's text holds its children, whose elements can't be read.
            if (source.RawValue != null)
                return;

            foreach (BaseElement element in source.AllNonEmptyElements())
            {
                if (element is BaseBlock block)
                {
                    BaseBlock foundDefaultBlock = destination.AllElements().FirstOrDefault(de => de.GetID() == block.GetID()) as BaseBlock;
                    if (foundDefaultBlock == null)
                        throw new System.Exception($"Child block not found in the destination block when trying to copy element dependencies.");

                    CopyDependenciesRecursively(block, foundDefaultBlock);
                }
                else if (element is BaseProperty property)
                {
                    BaseProperty foundDefaultProperty = destination.AllElements().FirstOrDefault(de => de.GetID() == property.GetID()) as BaseProperty;
                    if (foundDefaultProperty == null)
                        throw new System.Exception($"Child property not found in the destination block when trying to copy element dependencies.");

                    foundDefaultProperty.AddElementDependencies(property.GetElementDependenciesIDs());
                }
            }
        }

        /// <summary>
        /// Default elements exist on both sides, so each is matched by ID with First, which throws
        /// InvalidOperationException when the destination has no element with that ID; nested
        /// default blocks are copied by recursing.
        /// </summary>
        private static void CopyBlockRecursively(BaseBlock source, BaseBlock destination)
        {
            foreach (BaseElement element in source.DefaultElements)
            {
                if (element is BaseBlock defaultBlock)
                {
                    BaseBlock foundDefaultBlock = destination.DefaultElements.First(de => de.GetID() == defaultBlock.GetID()) as BaseBlock;
                    CopyBlockRecursively(defaultBlock, foundDefaultBlock);
                }
                else if (element is BaseProperty defaultProperty)
                {
                    BaseProperty foundDefaultProperty = destination.DefaultElements.First(de => de.GetID() == defaultProperty.GetID()) as BaseProperty;
                    CopyPropertyValue(defaultProperty, foundDefaultProperty);
                }
            }

            // Custom elements have no counterpart in the destination, so each is added as a clone
            // rather than as the source instance.
            foreach (BaseElement element in source.Elements)
            {
                destination.AddElement(element.Clone());
            }
        }

        /// <summary>
        /// Leaves the destination matching the source: an empty source only empties the
        /// destination, otherwise a non-empty destination is cleared before CopyTo writes into it.
        /// </summary>
        internal static void CopyElement(Element source, Element destination)
        {
            if (source.IsEmpty())
            {
                destination.Clear();
                // We don't need to do anything else, just clearing the element without doing anything else causes it to revert to default.
            }
            else
            {
                if (!destination.IsEmpty())
                    destination.Clear();

                // Copy
                source.CopyTo(destination);


                // We can't just copy the dependencies, as there are other raw values that depend on the element id that need to be changed.
                // For example this:
                // compileOptions {
                //    sourceCompatibility JavaVersion.VERSION_11
                //    targetCompatibility JavaVersion.VERSION_11
                // }
                //
                // We have to change that pretty much from scratch with correct replacements for where the default element id used to be.
            }
        }
        /// <summary>
        /// Same clear-then-copy rule as CopyElement, applied to properties; it is the per-property
        /// step of CopyBlockRecursively.
        /// </summary>
        internal static void CopyPropertyValue(BaseProperty source, BaseProperty destination)
        {
            if (source.IsEmpty())
            {
                destination.Clear();
                // We don't need to do anything else, just clearing the element without doing anything else causes it to revert to default.
            }
            else
            {
                if (!destination.IsEmpty())
                    destination.Clear();

                // Copy
                source.CopyTo(destination);
            }
        }

        /// <summary>
        /// Gathers the block and every element reached through GetAllCopiedElements, then, for each
        /// dependency ID of each of them, looks for an element with that ID inside this set.
        /// </summary>
        internal static void SetCopiedDependencies(this BaseBlock block)
        {
            List<BaseElement> allCopiedElements = new List<BaseElement> { block };
            allCopiedElements.AddRange(GetAllCopiedElements(block));

            foreach (BaseElement element in allCopiedElements)
            {
                // We need to create copy of dependencies, because when we remove the element dependency we are iterating and modifying enumeration same time..
                List<uint> dependenciesCopy = new List<uint>(element.GetElementDependenciesIDs());

                foreach (uint dependencyID in dependenciesCopy)
                {
                    // Lets find block with the ID
                    BaseElement copyDependencyElement = allCopiedElements.FirstOrDefault(ce => ce.GetID() == dependencyID);
                    // Dependency IDs that point outside the gathered set are left as they are.
                    if (copyDependencyElement == null)
                        continue;

                    // Lets swap dependency ID
                    element.RemoveElementDependencyById(dependencyID);
                    element.AddElementDependency(copyDependencyElement.GetID());
                }
            }
        }

        /// <summary>
        /// Depth-first and lazy: each element is yielded before its descendants.
        /// </summary>
        private static IEnumerable<BaseElement> GetAllCopiedElements<T>(T block)
            where T : BaseBlock
        {
            foreach (BaseElement copiedElement in block.AllElements())
            {
                yield return copiedElement;

                // Only elements whose immediate base type is BaseBlock are descended into; a
                // property, or a type two or more levels below BaseBlock, is yielded but not
                // expanded.
                if (copiedElement.GetType().BaseType != typeof(BaseBlock))
                    continue;

                BaseBlock copiedBlock = CastElement<BaseBlock>(copiedElement);
                foreach (BaseElement childOfCopiedBlock in GetAllCopiedElements(copiedBlock))
                {
                    yield return childOfCopiedBlock;
                }
            }
        }

        /// <summary>
        /// IsValid method to check if a child element/ block can be attached to the parent element/block
        /// Will throw an exception if the relationship is not valid
        /// </summary>
        /// <param name="element">Child element</param>
        /// <param name="parent">Parent element or block</param>
        internal static void ValidateRelationship(BaseElement element, BaseBlock parent)
        {
            try
            {
                // Because the recursive checks also come back through this method, self-parenting
                // is rejected for each descendant and ancestor pairing too, not only for the first
                // call.
                if (element == parent)
                    throw new System.ArgumentException("Trying to set a child as itself.");

                CheckRelationshipAndDependenciesLoop(element, parent);
            }
            catch (System.ArgumentException exception)
            {
                // Each level of the recursion wraps the exception again, so a deep failure arrives
                // as a chain of inner exceptions, one per level, each naming that level's parent
                // and child.
                string errorMessage = $"Failed to set \"{parent.GetName()}\" with ID \"{parent.GetID()}\" as a parent to \"{element.GetType().Name}\" with ID \"{element.GetID()}\".";
                throw new System.ArgumentException(errorMessage, exception);
            }
        }

        /// <summary>
        /// Does nothing unless the element is a block and a parent is given. It walks from the
        /// parent up through each ancestor and throws if any of them is among the block's elements.
        /// </summary>
        private static void CheckNoParentsInChildren(BaseElement element, BaseBlock parent)
        {
            BaseBlock block = element as BaseBlock;
            if (block == null || parent == null)
                return;

            // Standard circular relationship check
            for (BaseBlock ancestor = parent; ancestor != null; ancestor = ancestor.Parent)
            {
                if (block.AllElements().Contains(ancestor))
                    throw new System.ArgumentException($"Trying to set circular relationship. Element \"{block.GetType().Name}\" with ID \"{block.GetID()}\" " +
                                                        $"has a child element \"{ancestor.GetName()}\" with ID \"{ancestor.GetID()}\" which you are trying to set as a parent.");
            }
        }

        /// <summary>
        /// Besides the direct check, each element of a block is validated against the same parent,
        /// and the element itself is validated against the parent's parent, climbing one ancestor
        /// per call until Parent is null.
        /// </summary>
        private static void CheckRelationshipAndDependenciesLoop(BaseElement element, BaseBlock parent)
        {
            CheckNoParentsInChildren(element, parent);

            if (element is BaseBlock block)
            {
                foreach (BaseElement e in block.AllElements())
                {
                    // Check if there is any parent in child elements
                    ValidateRelationship(e, parent);
                }
            }

            if (parent.Parent != null)
                ValidateRelationship(element, parent.Parent);
        }

        /// <summary>
        /// Recursively go through dependencies to make sure that there are no circular dependencies.
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="newDependency">new dependency</param>
        internal static void CheckDependenciesLoop(BaseElement element, BaseElement newDependency)
        {
            // Follows the new dependency's own dependency IDs, resolving each among the elements
            // of the new dependency's parent, and throws once the chain reaches the element's ID.
            // Example: C depends on B, B depends on A; adding C as a dependency of A recurses from
            // C to B, finds A's ID there and throws. The same check is then repeated with the
            // element's parent, so a chain leading to any ancestor is rejected too.
            foreach (uint dependencyElementId in newDependency.GetElementDependenciesIDs())
            {
                // Check for direct circular reference
                if (dependencyElementId == element.GetID())
                    throw new System.ArgumentException("Cannot add dependency: Circular dependency detected. " +
                                                       "At least one of the Elements in the dependency chain depends on the element which you are trying to add a dependency to." +
                                                       $"Element {element.GetType().Name} with ID \"{dependencyElementId}\" depends on element \"{element.GetType().Name}\" with ID \"{element.GetID()}\".");

                // Check for reference in chain of dependencies
                BaseElement foundElement = newDependency.Parent.AllElements().FirstOrDefault(el => el.GetID() == dependencyElementId);
                CheckDependenciesLoop(element, foundElement);

            }

            //Get deeper in the element tree
            if (element.Parent != null)
                CheckDependenciesLoop(element.Parent, newDependency);
        }

        /// <summary>
        /// Returns a new list of clones in the same order; an empty list gives an empty list.
        /// </summary>
        internal static List<BaseElement> CloneCustomElementsList(List<BaseElement> list)
        {
            return list.Select(item => item.Clone()).ToList();
        }

        /// <summary>
        /// Builds the block body from its non-empty elements in dependency order; each element's
        /// text is trimmed of surrounding newlines and ended with exactly one newline.
        /// </summary>
        internal static string GenerateRawValue(BaseBlock block)
        {
            List<BaseElement> elementsWithContent = block.AllNonEmptyElements().ToList();

            // A block with no content gives null, not an empty string.
            if (elementsWithContent.Count == 0)
                return null;

            elementsWithContent = ArrangeElements(elementsWithContent);
            System.Text.StringBuilder rawValue = new System.Text.StringBuilder();

            bool firstElement = true;
            foreach (BaseElement element in elementsWithContent)
            {
                string elementString = element.ToString().Trim('\n');

                // A blank separator line goes before a block that follows plain elements, and
                // before any multi-line non-block element, but never at the very start. Since a
                // blank line always follows a block and firstElement is then reset, two blocks in
                // a row get one blank line between them, not two. Example: property p, block b,
                // property q gives p, blank, b-text, blank, q.
                if (rawValue.Length > 0 && (!firstElement && element is BaseBlock || !(element is BaseBlock) && elementString.Contains('\n')))
                    rawValue.Append("\n");

                rawValue.Append($"{elementString}\n");

                firstElement = false;
                if (element is BaseBlock)
                {
                    //Add new line after block
                    rawValue.Append("\n");
                    firstElement = true;
                }
            }

            return rawValue.ToString();
        }

        /// <summary>
        /// Checks a's direct dependency IDs for b's ID, then recurses into each dependency of a,
        /// resolved through a's parent with GetElement.
        /// </summary>
        private static bool ContainsElementInDependenciesTree(BaseElement a, BaseElement b)
        {
            if (a.GetElementDependenciesIDs().Contains(b.GetID()))
                return true;

            foreach (uint elementDependencyId in a.GetElementDependenciesIDs())
            {
                var dependency = a.Parent.GetElement(elementDependencyId, true);
                if (ContainsElementInDependenciesTree(dependency, b))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reorders the given list in place and returns the same list. Each pass looks for the
        /// first pair in which an earlier element has a later one in its dependency tree, moves the
        /// later one to the earlier one's index and starts over; it stops after a pass with no such
        /// pair. Example: [A, B, C] where A depends on C becomes [C, A, B].
        /// </summary>
        internal static List<BaseElement> ArrangeElements(List<BaseElement> elements)
        {
            bool arrange = true;

            while (arrange)
            {
                arrange = false;
                // Each pass iterates over a snapshot because the list itself is changed during the
                // pass.
                var iterationCollection = new List<BaseElement>(elements);

                for (var index1 = 0; index1 < iterationCollection.Count; index1++)
                {
                    BaseElement item1 = iterationCollection[index1];
                    for (int index2 = index1 + 1; index2 < iterationCollection.Count; index2++)
                    {
                        if (ContainsElementInDependenciesTree(item1, iterationCollection[index2]))
                        {
                            elements.Remove(iterationCollection[index2]);
                            elements.Insert(index1, iterationCollection[index2]);
                            arrange = true;
                            break;
                        }
                    }
                    if (arrange)
                        break;
                }
            }

            return elements;
        }

        /// <summary>
        /// Strips quotes only when both ends carry the same kind. TrimStart and TrimEnd remove
        /// every repeated quote on each side, so x wrapped in two double quotes on each side
        /// becomes x, while text opening with a single quote and closing with a double quote comes
        /// back unchanged.
        /// </summary>
        internal static string TrimStringQuotes(this string text)
        {
            if (text.StartsWith('"') && text.EndsWith('"'))
                text = text.TrimStart('"').TrimEnd('"');
            else if (text.StartsWith('\'') && text.EndsWith('\''))
                text = text.TrimStart('\'').TrimEnd('\'');

            return text;
        }

        /// <summary>
        /// Reads the value by invoking the property's public Get method through reflection and
        /// renders it as C# source text; generic property types go to the enum formatter, others
        /// are matched on their concrete type.
        /// </summary>
        internal static string GetPropertyValueString(this BaseProperty property)
        {
            System.Reflection.MethodInfo method = property.GetType().GetMethod("Get");
            object value = method.Invoke(property, new object[] {});

            if (property.GetType().IsGenericType)
                return GetGenericEnumTypeValue(property,value);
            else
            {
                string result;

                switch (property)
                {
                    case PropertyBoolean _:
                        result = value.ToString().ToLower(); //"true"/"false"
                        break;
                    case PropertyUnsignedInteger _:
                        result = value.ToString();
                        break;
                    case PropertyString _:
                        result = $"\"{value}\"";
                        break;
                    case PropertyStringArray _:
                        result = GetStringArray(value);
                        break;
                    default:
                        // Any other non-generic property type throws.
                        throw new System.ArgumentException("Unexpected type was used while trying to set test values");
                }

                return result;
            }
        }

        /// <summary>
        /// Finds which public property of the element's parent holds this exact instance, comparing
        /// by reference. It returns null when the element has no parent, when the parent exposes no
        /// BaseElement-typed properties, or when none of them holds the element.
        /// </summary>
        internal static System.Reflection.PropertyInfo GetElementProperty(BaseElement element)
        {
            List<System.Reflection.PropertyInfo> propertyInfos = GetElementProperties(element.Parent);
            if (propertyInfos == null || propertyInfos.Count == 0)
                return null;

            foreach (System.Reflection.PropertyInfo propertyInfo in propertyInfos)
            {
                object propertyValue = propertyInfo.GetValue(element.Parent);
                if (propertyValue == element)
                {
                    //We found our elements and the property key!
                    return propertyInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// The property's first generic argument is taken as the enum type; a single value, for
        /// example member A of enum E, is rendered as E.A. Only PropertyEnum&lt;&gt; definitions
        /// are accepted, and any other generic property type throws after the value has been
        /// formatted.
        /// </summary>
        private static string GetGenericEnumTypeValue(object property, object value)
        {
            System.Type[] typeArguments = property.GetType().GetGenericArguments();
            System.Type enumType = typeArguments[0];
            string result = "";

            if (value.GetType().IsArray)
            {
                foreach (object item in (System.Array)value)
                {
                    if (!string.IsNullOrEmpty(result))
                        result += ", ";
                    result += $"{ enumType.Name}.{ System.Enum.GetName(enumType, item)}";
                }
            }
            else
                result = System.Enum.GetName(enumType, value);

            switch (property.GetType().GetGenericTypeDefinition())
            {
                case var c when c == typeof(PropertyEnum<>):
                    return $"{enumType.Name}.{result}";
                default:
                    throw new System.ArgumentException($"Unexpected type {property.GetType()} was used while trying to set test values");
            }
        }

        /// <summary>
        /// Quotes each item and joins the items with a comma and a space, so items a and b give new
        /// string[]{"a", "b"}, and an empty array gives new string[]{}.
        /// </summary>
        private static string GetStringArray(object value)
        {
            string result = "";
            foreach (object item in (System.Array)value)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ", ";
                result += $"\"{item}\"";
            }

            return "new string[]{" + result + "}";
        }

        /// <summary>
        /// A null parent gives null rather than an empty list, which GetElementProperty checks for.
        /// IsSubclassOf keeps only property types strictly derived from BaseElement, not
        /// BaseElement itself.
        /// </summary>
        private static List<System.Reflection.PropertyInfo> GetElementProperties(BaseElement parentElement)
        {
            return parentElement?.GetType().GetProperties().Where(pi => pi.PropertyType.IsSubclassOf(typeof(BaseElement))).ToList();
        }

        private static string StringToLiteral(string input)
        {
            System.Text.StringBuilder literal = new System.Text.StringBuilder();

            foreach (char c in input)
            {
                switch (c)
                {
                    case '\'': literal.Append(@"\'"); break;
                    case '\"': literal.Append("\\\""); break;
                    case '\\': literal.Append(@"\\"); break;
                    case '\0': literal.Append(@"\0"); break;
                    case '\a': literal.Append(@"\a"); break;
                    case '\b': literal.Append(@"\b"); break;
                    case '\f': literal.Append(@"\f"); break;
                    case '\n': literal.Append(@"\n"); break;
                    case '\r': literal.Append(@"\r"); break;
                    case '\t': literal.Append(@"\t"); break;
                    case '\v': literal.Append(@"\v"); break;
                    case '{': literal.Append(@"{{"); break;
                    case '}': literal.Append(@"}}"); break;
                    default:
                        if (System.Char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.Control)
                        {
                            literal.Append(c);
                        }
                        else
                        {
                            literal.Append(@"\u");
                            literal.Append(((ushort)c).ToString("x4"));
                        }
                        break;
                }
            }
            return literal.ToString();
        }

        /// <summary>
        /// Turns raw multi-line text into C# source for one concatenated interpolated string. Each
        /// non-empty line becomes a piece opened with $", the pieces are joined by an escaped
        /// newline, a closing quote, a plus and a real line break, and a single closing quote ends
        /// the last piece. Example: a and b on two lines give $"a\n" + on one line and $"b" on the
        /// next. Empty lines are dropped, and the last line carries no \n escape.
        /// </summary>
        public static string GetRawValueBlock(this string rawValue)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string[] lines = rawValue.Split('\n');

            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line))
                    continue;

                if (sb.Length != 0)
                    sb.Append(@"\n"" +" + "\n");

                sb.Append("$\"" + StringToLiteral(line));
            }

            sb.Append("\"");

            return sb.ToString();
        }

        /// <summary>
        /// Wraps the block's raw text as name { ... }, indenting each non-blank line by indentation
        /// spaces, while whitespace-only lines stay as they are. With name android, raw lines a and
        /// b and indentation 4, the result is android {, four spaces then a, four spaces then b,
        /// and a closing brace. An empty string comes back when there is no raw text, and the raw
        /// text alone when the block has no name.
        /// </summary>
        internal static string SerializeBlock(BaseBlock block, int indentation)
        {
            // Trailing newlines are trimmed so no blank line appears before the closing brace.
            string raw = block.GetRaw()?.TrimEnd('\n');
            if (string.IsNullOrEmpty(raw))
                return string.Empty;

            if (string.IsNullOrEmpty(block.GetName()))
                return raw;

            string[] lines = raw.Split('\n');

            string indentedRaw = string.Join("\n", lines.Select(line => !string.IsNullOrWhiteSpace(line) ? new string(' ', indentation) + line : line));

            return $"{block.GetName()} {{\n{indentedRaw}\n}}";
        }
    }
}
