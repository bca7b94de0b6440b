/*
 * Reads two manifests, parses them, and walks the two element trees in step from their roots,
 * pairing each original child with its best-scoring modified child, then writes C# statements into
 * one StringBuilder for every removal, addition and attribute difference it finds. ConvertElement
 * drives the walk; the Handle* methods emit removals and additions, and the Convert* methods write
 * whole new subtrees. Any statement that refers to an existing element first needs a variable or
 * path for it, built by GenerateElementPath and the two *Getter methods. These emit their "var"
 * declarations when first asked and cache the results in m_VariableMap and m_ElementPathMap, so
 * each declaration appears once and always before the statements that use it. Comparison scores
 * are cached per instance, while the counter behind generated variable names is static and is
 * shared by every instance until ResetVarCounter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

// Given a Manifest diff, the Template Converter generates c# source code that can
// be used inside gradle templates to get the corresponding changes

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Each public conversion creates its own instance, so the caches and output buffer start empty
    /// for every manifest pair.
    /// </summary>
    internal class ManifestTemplateConverter
    {
        /// <summary>
        /// Every comparison made is kept here, in the argument order it was requested. Lookups scan
        /// the list linearly, and nothing is ever removed.
        /// </summary>
        List<ElementComparisonResult> m_ElementComparisonResults = new List<ElementComparisonResult>();
        StringBuilder m_Content = new StringBuilder();
        /// <summary>
        /// Maps an element to the expression the generated code uses for it. Elements located
        /// through a getter are stored with a trailing "?", so later member access in the generated
        /// code becomes C# null-conditional, such as "outerM4?.Remove();".
        /// </summary>
        Dictionary<BaseElement, string> m_VariableMap = new Dictionary<BaseElement, string>();
        /// <summary>
        /// Caches the path expression per element, so a getter declaration reached through
        /// GenerateElementPath is written only once per conversion.
        /// </summary>
        Dictionary<BaseElement, string> m_ElementPathMap = new Dictionary<BaseElement, string>();
        /// <summary>
        /// Static, so names stay unique across conversions until ResetVarCounter sets it back to
        /// zero.
        /// </summary>
        static int s_VarNameCounter = 0;
        /// <summary>
        /// Starts true so the output never begins with a blank line.
        /// </summary>
        bool m_LastLineEmpty = true;

        /// <summary>
        /// Both files are read as text and parsed; manifestPropertyName becomes the first segment
        /// of every emitted path that is not rooted at a generated variable.
        /// </summary>
        public static string ConvertFile(string manifestPropertyName, string originalManifestPath, string changedManifestPath)
        {
            var originalManifestFilePath = new NiceIO.NPath(originalManifestPath);
            var changedManifestFilePath = new NiceIO.NPath(changedManifestPath);

            string originalContent = originalManifestFilePath.ReadAllText();
            var originalManifest = AndroidManifestUtils.Parse(originalContent);

            string changedContent = changedManifestFilePath.ReadAllText();
            var changedManifest = AndroidManifestUtils.Parse(changedContent);

            return ConvertManifest(manifestPropertyName, originalManifest, changedManifest);
        }

        /// <summary>
        /// Starts the recursive diff at the two parsed root elements and returns everything
        /// appended along the way.
        /// </summary>
        public static string ConvertManifest(string manifestPropertyName, AndroidManifestFile originalManifest, AndroidManifestFile changedManifest)
        {
            var templateConverter = new ManifestTemplateConverter();

            templateConverter.ConvertElement(manifestPropertyName, originalManifest.Manifest, changedManifest.Manifest);

            return templateConverter.m_Content.ToString();
        }

        /// <summary>
        /// A default element is addressed as a property named after its type under the parent's
        /// path. For example, with root name "p", a root of type Outer and a removed child of type
        /// Inner, this emits "p.Outer.Inner.Remove();".
        /// </summary>
        void HandleRemovedDefaultElement(string rootPropertyName, BaseElement removedElement)
        {
            string parentElementPath = GenerateElementPath(rootPropertyName, removedElement.Parent);
            string removedElementPath = parentElementPath + "." + removedElement.GetType().Name;
            AppendLine(removedElementPath + ".Remove();");
        }

        /// <summary>
        /// The added element is reached through the original parent's path and is not constructed.
        /// Only its attributes and its whole subtree are written, as if everything under it were
        /// new.
        /// </summary>
        void HandleAddedDefaultElement(string rootPropertyName, BaseElement originalParent, BaseElement addedElement)
        {
            string parentElementPath = GenerateElementPath(rootPropertyName, originalParent);
            string addedElementName = parentElementPath + "." + addedElement.GetType().Name;
            ConvertElementAttributes(addedElement, addedElementName);
            ConvertChildElements(addedElementName, addedElement);
        }

        /// <summary>
        /// ListElementGetter declares a variable that locates the element by its attributes, and
        /// the "?" it carries makes the emitted call "name?.Remove();".
        /// </summary>
        void HandleRemovedListElement(string rootPropertyName, BaseElement removedElement, PropertyInfo listProperty)
        {
            string variableName = ListElementGetter(rootPropertyName, removedElement, listProperty);
            AppendLine(variableName + ".Remove();");
        }

        /// <summary>
        /// The parent path comes from the original tree, because the generated code edits the
        /// original manifest, while the element itself comes from the modified tree.
        /// </summary>
        void HandleAddedListElement(string rootPropertyName, BaseElement originalParent, BaseElement addedElement, PropertyInfo listProperty)
        {
            string parentElementPath = GenerateElementPath(rootPropertyName, originalParent);
            ConvertListElement(parentElementPath, addedElement, listProperty);
        }

        /// <summary>
        /// If the element already has a variable from an earlier statement, that variable is reused
        /// instead of declaring a second getter.
        /// </summary>
        void HandleRemovedCustomElement(string rootPropertyName, BaseElement removedElement)
        {
            string customElementVariableName;

            if (!m_VariableMap.TryGetValue(removedElement, out customElementVariableName))
            {
                customElementVariableName = CustomElementGetter(rootPropertyName, removedElement);
            }

            AppendLine(customElementVariableName + ".Remove();");
        }

        void HandleAddedCustomElement(string rootPropertyName, BaseElement addedElement, BaseElement originalParent)
        {
            string parentElementPath = GenerateElementPath(rootPropertyName, originalParent);
            ConvertCustomElement(parentElementPath, addedElement);
        }

        /// <summary>
        /// Emits an AddCustomElement call named after the element. The map entry gets the "?"
        /// suffix and is used for the attribute setters, while the children are written against the
        /// bare variable name.
        /// </summary>
        void ConvertCustomElement(string parentNamesPath, BaseElement addedElement)
        {
            string elementVariableName = GetUniqueVarName("customElement");
            m_VariableMap[addedElement] = elementVariableName + "?";

            AppendLine("var " + elementVariableName + " = " + parentNamesPath + ".AddCustomElement(\"" + addedElement.GetName() + "\");");
            ConvertElementAttributes(addedElement, m_VariableMap[addedElement]);
            ConvertChildElements(elementVariableName, addedElement);
        }

        /// <summary>
        /// Writes a blank separator line, a constructor, an AddElement call on the parent's list
        /// property, and then the element's attributes and subtree. The map entry has no "?", so
        /// later references to this element use plain member access.
        /// </summary>
        void ConvertListElement(string parentNamesPath, BaseElement addedElement, PropertyInfo listProperty)
        {
            string elementVariableName = GetUniqueVarName(GetElementName(addedElement));
            m_VariableMap[addedElement] = elementVariableName;

            SetEmptyLine();
            AppendLine(GetClassConstructor(addedElement, elementVariableName));
            AppendLine(parentNamesPath + "." + listProperty.Name + ".AddElement(" + elementVariableName + ");");
            ConvertElementAttributes(addedElement, elementVariableName);
            ConvertChildElements(elementVariableName, addedElement);
        }

        /// <summary>
        /// Memoized by m_VariableMap. On the first call for an element, any parent declarations are
        /// emitted first by GenerateElementPath, then an optional attributes dictionary, then "var
        /// customElementMn = parent.CustomElements.GetElement("name"[, dictionary]);".
        /// </summary>
        string CustomElementGetter(string rootPropertyName, BaseElement customElement)
        {
            string customElementVariableName;

            if (m_VariableMap.TryGetValue(customElement, out customElementVariableName))
            {
                return customElementVariableName;
            }

            customElementVariableName = GetUniqueVarName("customElement");
            // The variable is registered before the parent path is generated, so a repeated
            // request for this element during that call finds the map entry instead of declaring
            // the getter again.
            m_VariableMap[customElement] = customElementVariableName + "?";

            string parentElementPath = GenerateElementPath(rootPropertyName, customElement.Parent);

            string elementAttributes;
            var customAttributes = customElement.CustomAttributes.Values;

            // Only the element's custom attributes go into the lookup dictionary; with none, the
            // getter is called with the name alone.
            if (customAttributes.Count > 0)
            {
                string attributesObjName = GetUniqueVarName("attributes");
                // Each attribute becomes one dictionary initializer entry, for example [\"a\"] =
                // \"1\", with the value placed between quotes as it stands.
                var namesValueList = customAttributes.Select((attr) => "[\"" + attr.Name + "\"] = \"" + attr.Value + "\"");
                string attributesObject = string.Join(", ", namesValueList) ?? "";
                string attributesDeclaration = "var " + attributesObjName + " = new Dictionary<string, string>() { " + attributesObject + " };";

                AppendLine(attributesDeclaration);

                elementAttributes = "\"" + customElement.GetName() + "\", " + attributesObjName;
            }
            else
            {
                elementAttributes = "\"" + customElement.GetName() + "\"";
            }

            string customElementGetter = "var " + customElementVariableName + " = " + parentElementPath + ".CustomElements.GetElement(" + elementAttributes + ");";
            AppendLine(customElementGetter);

            return m_VariableMap[customElement];
        }

        /// <summary>
        /// Works like CustomElementGetter, but the lookup uses the element's standard attributes
        /// and goes through the list property that holds it. The variable number is taken before
        /// the dictionary's, so two attributes could give "var attributesM5 = ...{ ["a"] = "1",
        /// ["b"] = "2" };" followed by "var outerM4 = path.Outers.GetElement(attributesM5);".
        /// </summary>
        string ListElementGetter(string rootPropertyName, BaseElement listElement, PropertyInfo listProperty)
        {
            string listElementVariableName;
            if (m_VariableMap.TryGetValue(listElement, out listElementVariableName))
            {
                return listElementVariableName;
            }

            string parentElementPath = GenerateElementPath(rootPropertyName, listElement.Parent);

            listElementVariableName = GetUniqueVarName(GetElementName(listElement));
            m_VariableMap[listElement] = listElementVariableName + "?";

            string elementAttributes;

            // Attributes without a value are left out of the lookup. When none remain, the literal
            // null is passed in place of a dictionary.
            var attributes = listElement.GetAttributes().Where((attr) => attr.Value != null).ToList();

            if (attributes.Count > 0)
            {
                string attributesObjName = GetUniqueVarName("attributes");
                var namesValueList = attributes.Select((attr) => "[\"" + attr.Name + "\"] = \"" + attr.Value + "\"");
                string attributesObject = string.Join(", ", namesValueList) ?? "";
                string attributesDeclaration = "var " + attributesObjName + " = new Dictionary<string, string>() { " + attributesObject + " };";

                AppendLine(attributesDeclaration);

                elementAttributes = attributesObjName;
            }
            else
            {
                elementAttributes = "null";
            }

            string elementGetter = "var " + listElementVariableName + " = " + parentElementPath + "." + listProperty.Name + ".GetElement(" + elementAttributes + ");";
            AppendLine(elementGetter);

            return m_VariableMap[listElement];
        }

        /// <summary>
        /// Memoized per element. A custom element resolves to its getter variable. Otherwise the
        /// code climbs the default-element ancestors, joining their type names, until it meets an
        /// element that sits in a list. That element's getter variable then becomes the prefix and
        /// the climb stops. With no list ancestor, the root property name becomes the prefix.
        /// </summary>
        string GenerateElementPath(string rootPropertyName, BaseElement element)
        {
            string elementPath;

            if (m_ElementPathMap.TryGetValue(element, out elementPath))
            {
                return elementPath;
            }

            var currentElement = element;

            // The custom-element check applies only to the starting element, not to ancestors met
            // during the climb.
            if (currentElement.Parent != null && currentElement.Parent.CustomElements.ToList().Contains(element))
            {
                elementPath = CustomElementGetter(rootPropertyName, element);
                m_ElementPathMap[element] = elementPath;
                return elementPath;
            }

            string path = String.Empty;

            while (currentElement != null)
            {
                if (currentElement.ParentList != null)
                {
                    // Finds which list property of the parent holds the element. If more than one
                    // list contains it, the last one checked wins; if none does, the exception
                    // below is thrown.
                    List<PropertyInfo> listProperties = ManifestTemplateConverterUtils.GetChildElementListProperties(currentElement.Parent);

                    PropertyInfo parentListProperty = null;
                    foreach (var listProperty in listProperties)
                    {
                        var elementsList = ((System.Collections.IEnumerable)listProperty.GetValue(currentElement.Parent)).Cast<BaseElement>().ToList();
                        if (elementsList.Contains(currentElement))
                            parentListProperty = listProperty;
                    }

                    if (parentListProperty == null)
                        throw new Exception("Unable to get parent list from the properties for element " + currentElement.GetName());

                    string listElementGetter = ListElementGetter(rootPropertyName, currentElement, parentListProperty);

                    // For example, a default element of type Inner under a list element with
                    // variable "outerM4?" gets the path "outerM4?.Inner".
                    path = string.IsNullOrEmpty(path) ? listElementGetter : listElementGetter + "." + path;
                    m_ElementPathMap[element] = path;
                    return path;
                }

                path = string.IsNullOrEmpty(path) ? currentElement.GetType().Name : currentElement.GetType().Name + "." + path;
                currentElement = currentElement.Parent;
            }

            // Reached only when no ancestor sits in a list, so the path is the root name followed
            // by every type name from the root down.
            path = rootPropertyName + "." + path;
            m_ElementPathMap[element] = path;
            return path;
        }

        /// <summary>
        /// Diffs one matched pair of elements and recurses into matched children. Output is written
        /// in a fixed order: default, list and custom children, each with originals first and then
        /// unmatched modified ones, and finally this element's removed and changed attributes.
        /// </summary>
        void ConvertElement(string rootPropertyName, BaseElement originalParentElement, BaseElement modifiedParentElement)
        {
            // Pairing covers all children at once, so the checks below only test for a null
            // partner (removal) or the absence of an element from the values (addition).
            Dictionary<BaseElement, BaseElement> elementsMap = MapOriginalToModified(
                ManifestTemplateConverterUtils.GetAllChildElements(originalParentElement),
                ManifestTemplateConverterUtils.GetAllChildElements(modifiedParentElement));

            // handle the default element check
            var originalDefaultElements = originalParentElement.DefaultElements;
            foreach (var originalDefaultElement in originalDefaultElements)
            {
                // Ignore ignored elements
                if (!originalDefaultElement.IsIncluded)
                {
                    continue;
                }

                // A null value means the matching found no partner of the same name, or only one
                // scored None, so the element counts as removed.
                BaseElement modifiedElement = elementsMap[originalDefaultElement];
                if (modifiedElement != null)
                {
                    ConvertElement(rootPropertyName, originalDefaultElement, modifiedElement);
                }
                else
                {
                    HandleRemovedDefaultElement(rootPropertyName, originalDefaultElement);
                    SetEmptyLine();
                }
            }

            var modifiedDefaultElements = modifiedParentElement.DefaultElements;
            foreach (var modifiedDefaultElement in modifiedDefaultElements)
            {
                // Ignore ignored elements
                if (!modifiedDefaultElement.IsIncluded)
                {
                    continue;
                }

                // A modified element that is a value in the map was already handled through its
                // original partner; only unmatched ones are emitted as additions, with a linear
                // search per element.
                if (elementsMap.ContainsValue(modifiedDefaultElement))
                {
                    continue;
                }

                HandleAddedDefaultElement(rootPropertyName, originalParentElement, modifiedDefaultElement);
                SetEmptyLine();
            }

            // Handle List element changes
            {
                var originalListProperties = ManifestTemplateConverterUtils.GetChildElementListProperties(originalParentElement);
                foreach (var listProperty in originalListProperties)
                {
                    var originalElementList = ((System.Collections.IEnumerable)listProperty.GetValue(originalParentElement)).Cast<BaseElement>();

                    foreach (var originalElement in originalElementList)
                    {
                        // Ignore ignored elements
                        if (!originalElement.IsIncluded)
                        {
                            continue;
                        }

                        // The same rule as for default elements applies, but the removal is
                        // written through a getter that finds the element by its attributes.
                        BaseElement modifiedElement = elementsMap[originalElement];
                        if (modifiedElement != null)
                        {
                            ConvertElement(rootPropertyName, originalElement, modifiedElement);
                        }
                        else
                        {
                            HandleRemovedListElement(rootPropertyName, originalElement, listProperty);
                            SetEmptyLine();
                        }
                    }
                }

                var modifiedListProperties = ManifestTemplateConverterUtils.GetChildElementListProperties(modifiedParentElement);
                foreach (var listProperty in modifiedListProperties)
                {
                    var modifiedElementList = ((System.Collections.IEnumerable)listProperty.GetValue(modifiedParentElement)).Cast<BaseElement>();

                    foreach (var modifiedElement in modifiedElementList)
                    {
                        // Ignore ignored elements
                        if (!modifiedElement.IsIncluded)
                        {
                            continue;
                        }

                        if (elementsMap.ContainsValue(modifiedElement))
                        {
                            continue;
                        }

                        HandleAddedListElement(rootPropertyName, originalParentElement, modifiedElement, listProperty);
                        SetEmptyLine();
                    }
                }
            }

            // Handle custom element changes
            {
                var originalCustomElements = originalParentElement.CustomElements;
                foreach (var originalCustomElement in originalCustomElements)
                {
                    // Ignore ignored elements
                    if (!originalCustomElement.IsIncluded)
                    {
                        continue;
                    }

                    // A matched custom element is diffed recursively like any other; an unmatched
                    // one is removed through its getter variable.
                    BaseElement modifiedElement = elementsMap[originalCustomElement];
                    if (modifiedElement != null)
                    {
                        ConvertElement(rootPropertyName, originalCustomElement, modifiedElement);
                    }
                    else
                    {
                        HandleRemovedCustomElement(rootPropertyName, originalCustomElement);
                        SetEmptyLine();
                    }
                }

                var modifiedCustomElements = modifiedParentElement.CustomElements;
                foreach (var modifiedCustomElement in modifiedCustomElements)
                {
                    // Ignore ignored elements
                    if (!modifiedCustomElement.IsIncluded)
                    {
                        continue;
                    }

                    if (elementsMap.ContainsValue(modifiedCustomElement))
                    {
                        continue;
                    }

                    HandleAddedCustomElement(rootPropertyName, modifiedCustomElement, originalParentElement);
                    SetEmptyLine();
                }
            }

            // Handle attribute changes
            var modifiedAttributes = modifiedParentElement.GetAllAttributes();
            var originalAttributes = originalParentElement.GetAllAttributes();
            // An original attribute with a value is removed only when no modified attribute has
            // the same name. A changed value is handled by the setter loop instead.
            foreach (var originalAttribute in originalAttributes)
            {
                // Ignore ignored attributes
                if (originalAttribute.Value == null)
                {
                    continue;
                }

                if (!modifiedAttributes.All((attr) => attr.Name != originalAttribute.Name))
                {
                    continue;
                }

                AppendLine(GetAttributeRemover(rootPropertyName, originalAttribute, originalParentElement));
                SetEmptyLine();
            }

            // A setter is written when the name is missing from the original or is present there
            // with a different value. For example, original a="1" and modified a="2" give a
            // setter, an added b gives a setter, and an unchanged a gives none.
            foreach (var modifiedAttribute in modifiedAttributes)
            {
                if (!originalAttributes.All((attr) => attr.Name != modifiedAttribute.Name) &&
                    !originalAttributes.Any((originalAttribute) => originalAttribute.Name == modifiedAttribute.Name && originalAttribute.Value != modifiedAttribute.Value))
                {
                    continue;
                }

                AppendLine(GetAttributeSetter(rootPropertyName, modifiedAttribute, originalParentElement));
                SetEmptyLine();
            }
        }

        /// <summary>
        /// Scores every included original against every included modified element, sorting each
        /// original's candidates from best to worst, and then assigns partners greedily, letting
        /// better matches take over. Final pairs scoring None become null.
        /// </summary>
        Dictionary<BaseElement, BaseElement> MapOriginalToModified(List<BaseElement> originalElements, List<BaseElement> modifiedElements)
        {
            var elementsScoreDictionary = new Dictionary<BaseElement, List<ElementComparisonResult>>();
            var elementMap = new Dictionary<BaseElement, ElementComparisonResult>();

            // Generate matching map
            foreach (var originalElement in originalElements)
            {
                // ignored elements don't need to be mapped
                if (!originalElement.IsIncluded)
                {
                    continue;
                }

                elementsScoreDictionary[originalElement] = new List<ElementComparisonResult>();

                foreach (var modifiedElement in modifiedElements)
                {
                    // ignored elements don't need to be mapped
                    if (!modifiedElement.IsIncluded)
                    {
                        continue;
                    }
                    elementsScoreDictionary[originalElement].Add(CompareElements(originalElement, modifiedElement));
                }

                // OrderByDescending is a stable sort, so candidates with equal scores keep the
                // order of the modified list.
                elementsScoreDictionary[originalElement] = elementsScoreDictionary[originalElement].OrderByDescending((ElementComparisonResult r) => r.MatchScore).ToList();
            }

            foreach (var originalElement in originalElements)
            {
                if (!originalElement.IsIncluded)
                {
                    continue;
                }

                MapOriginalElementToModified(originalElement, elementsScoreDictionary, elementMap);
            }

            // Originals that got no candidate or only a None result map to null, which
            // ConvertElement treats as a removal.
            var simpleMap = elementMap.ToDictionary((KeyValuePair<BaseElement, ElementComparisonResult> keyVal) => keyVal.Key, (KeyValuePair<BaseElement, ElementComparisonResult> keyVal) =>
                keyVal.Value != null && keyVal.Value.MatchScore > ElementComparisonResult.ElementMatchScore.None ? keyVal.Value.Second : null);

            return simpleMap;
        }

        /// <summary>
        /// The entry is cleared first, so a displaced original also gives up its old claim when it
        /// is matched again. Candidates are tried best first, and only those with the same name
        /// count. An unclaimed candidate is taken. A claimed one is taken over only when the
        /// current holder scores strictly lower, and the displaced holder then looks for its next
        /// candidate by recursion. For example, if O1 claims M with SameName and O2 scores
        /// SameName|SameAttributes against M, O2 takes M and O1 ends up null unless it has another
        /// same-named candidate.
        /// </summary>
        static void MapOriginalElementToModified(BaseElement originalElement, Dictionary<BaseElement, List<ElementComparisonResult>> elementsScoreDictionary,
            Dictionary<BaseElement, ElementComparisonResult> elementMap)
        {
            List<ElementComparisonResult> results = elementsScoreDictionary[originalElement];
            elementMap[originalElement] = null;

            if (results.Count <= 0)
            {
                return;
            }

            foreach (var result in results)
            {
                if (originalElement.GetName() != result.Second.GetName())
                {
                    continue;
                }
                if (elementMap.Values.All((res) => res == null || !ReferenceEquals(res.Second, result.Second)))
                {
                    elementMap[originalElement] = result;
                    break;
                }

                ElementComparisonResult collidingElement = elementMap.FirstOrDefault(keyVal => keyVal.Value != null && ReferenceEquals(keyVal.Value.Second, result.Second)).Value;

                // On an equal or higher score the current holder keeps the candidate, and the loop
                // moves on to the next candidate.
                if (collidingElement != null && collidingElement.MatchScore < result.MatchScore)
                {
                    elementMap[originalElement] = result;
                    MapOriginalElementToModified(collidingElement.First, elementsScoreDictionary, elementMap);
                    break;
                }
            }
        }

        /// <summary>
        /// A cached result for this ordering is returned as it is. A hit in the reverse direction
        /// is stored again as a new result in this argument order with the same score. Results are
        /// compared by the numeric value of the combined flags, so higher flag bits weigh more.
        /// </summary>
        ElementComparisonResult CompareElements(BaseElement originalElement, BaseElement modifiedElement)
        {
            var comparisonResult = m_ElementComparisonResults.FirstOrDefault(cr => cr.IsComparingElements(originalElement, modifiedElement));

            if (comparisonResult != null)
                return comparisonResult;

            comparisonResult = m_ElementComparisonResults.FirstOrDefault(cr => cr.IsComparingElementsReverse(originalElement, modifiedElement));

            if (comparisonResult != null)
            {
                comparisonResult = new ElementComparisonResult(originalElement, modifiedElement, comparisonResult.MatchScore);
                m_ElementComparisonResults.Add(comparisonResult);
                return comparisonResult;
            }

            // Elements with different names always score None and their children are not examined.
            if (originalElement.GetName() != modifiedElement.GetName())
            {
                comparisonResult = new ElementComparisonResult(originalElement, modifiedElement, ElementComparisonResult.ElementMatchScore.None);
                m_ElementComparisonResults.Add(comparisonResult);
                return comparisonResult;
            }

            var matchScore = ElementComparisonResult.ElementMatchScore.SameName;

            if (ManifestTemplateConverterUtils.AttributesIdentical(originalElement, modifiedElement))
                matchScore |= ElementComparisonResult.ElementMatchScore.SameAttributes;

            List<BaseElement> originalChildren = ManifestTemplateConverterUtils.GetAllChildElements(originalElement);
            List<BaseElement> modifiedChildren = ManifestTemplateConverterUtils.GetAllChildElements(modifiedElement);

            bool namesAreSame = true, attributesAreSame = true;

            // For each original child, keeps the best score among same-named modified children.
            // SameChildrenNames survives only if every original child has a same-named partner,
            // and SameChildrenAttributes only if every one has a partner with identical
            // attributes. Extra modified children never clear either flag, and with no original
            // children both flags are set.
            foreach (var childA in originalChildren)
            {
                ElementComparisonResult.ElementMatchScore childMaxScore = ElementComparisonResult.ElementMatchScore.None;
                foreach (var childB in modifiedChildren)
                {
                    ElementComparisonResult.ElementMatchScore childMatchScore = ElementComparisonResult.ElementMatchScore.None;

                    if (childA.GetName() != childB.GetName())
                        continue;

                    childMatchScore |= ElementComparisonResult.ElementMatchScore.SameName;

                    if (ManifestTemplateConverterUtils.AttributesIdentical(childA, childB))
                        childMatchScore |= ElementComparisonResult.ElementMatchScore.SameAttributes;

                    // The recursive result only affects which candidate counts as this child's
                    // best. Its flags are not copied into the parent's score directly, and the
                    // call also fills the cache for deeper pairs.
                    var subChildResult = CompareElements(childA, childB).MatchScore;

                    if ((subChildResult & ElementComparisonResult.ElementMatchScore.SameName) != 0)
                        childMatchScore |= ElementComparisonResult.ElementMatchScore.SameChildrenNames;

                    if ((subChildResult & ElementComparisonResult.ElementMatchScore.SameAttributes) != 0)
                        childMatchScore |= ElementComparisonResult.ElementMatchScore.SameChildrenAttributes;

                    if (childMatchScore > childMaxScore)
                        childMaxScore = childMatchScore;
                }

                if ((childMaxScore & ElementComparisonResult.ElementMatchScore.SameName) == 0)
                    namesAreSame = false;

                if ((childMaxScore & ElementComparisonResult.ElementMatchScore.SameAttributes) == 0)
                    attributesAreSame = false;
            }

            if (namesAreSame)
                matchScore |= ElementComparisonResult.ElementMatchScore.SameChildrenNames;

            if (attributesAreSame)
                matchScore |= ElementComparisonResult.ElementMatchScore.SameChildrenAttributes;

            comparisonResult = new ElementComparisonResult(originalElement, modifiedElement, matchScore);
            m_ElementComparisonResults.Add(comparisonResult);
            return comparisonResult;
        }

        /// <summary>
        /// Writes a newly added element's subtree: custom children first, then list children, then
        /// default children, each default child addressed by type name under the parent's path and
        /// recursed into.
        /// </summary>
        void ConvertChildElements(string parentNamesPath, BaseElement parentElement)
        {
            var childElements = parentElement.DefaultElements;

            ConvertCustomElements(parentNamesPath, parentElement);
            ConvertChildElementLists(parentNamesPath, parentElement);

            foreach (var childElement in childElements)
            {
                var childName = parentNamesPath + "." + childElement.GetType().Name;
                ConvertElementAttributes(childElement, childName);
                ConvertChildElements(childName, childElement);
            }
        }

        void ConvertChildElementLists(string parentNamesPath, BaseElement parentElement)
        {
            var listProperties = ManifestTemplateConverterUtils.GetChildElementListProperties(parentElement);

            // When the parent was just registered in m_VariableMap by ConvertListElement or
            // ConvertCustomElement, this lookup returns that variable and declares no getter.
            string parentElementPath = GenerateElementPath(parentNamesPath, parentElement);

            foreach (var listProperty in listProperties)
            {
                var elementsList = ((System.Collections.IEnumerable)listProperty.GetValue(parentElement)).Cast<BaseElement>();

                foreach (var element in elementsList)
                {
                    // Ignore ignored elements
                    if (!element.IsIncluded)
                    {
                        continue;
                    }

                    ConvertListElement(parentElementPath, element, listProperty);
                }
            }
        }

        /// <summary>
        /// Every custom child is written as new. IsIncluded is not checked here, unlike the list
        /// children.
        /// </summary>
        void ConvertCustomElements(string parentNamesPath, BaseElement parentElement)
        {
            var customElementList = parentElement.CustomElements;

            foreach (var customElement in customElementList)
            {
                ConvertCustomElement(parentNamesPath, customElement);
            }
        }

        /// <summary>
        /// An empty result is dropped by AppendLine, so elements with no set attributes add no
        /// line.
        /// </summary>
        void ConvertElementAttributes(BaseElement element, string elementPath)
        {
            AppendLine(GetAttributesStringSetter(element, elementPath));
        }

        /// <summary>
        /// Lowercases only the first character of the runtime type name, so a type named Outer
        /// gives "outer", which GetUniqueVarName turns into something like "outerM3".
        /// </summary>
        static string GetElementName(BaseElement element)
        {
            var elementType = element.GetType();
            var nameChars = elementType.Name.ToCharArray();
            nameChars[0] = char.ToLower(nameChars[0]);

            return new string(nameChars);
        }

        string GetClassConstructor(BaseElement element, string elementVarName)
        {
            var elementType = element.GetType();
            return "var " + elementVarName + " = new " + elementType.Name + "();";
        }

        /// <summary>
        /// Each attribute with a value is matched by name against the Name of every typed attribute
        /// property on the element's attributes object. A match is written by the utility setter;
        /// an unmatched attribute becomes a SetCustomAttribute call with its raw value in quotes.
        /// The lines are joined with newlines.
        /// </summary>
        string GetAttributesStringSetter(BaseElement element, string elementVarName)
        {
            object attributesClassInstance = ManifestTemplateConverterUtils.GetAttributesObject(element);
            List<PropertyInfo> attributeProperties = ManifestTemplateConverterUtils.GetAttributeProperties(element);
            List<BaseAttribute> setAttributes = element.GetAttributes().ToList();

            string setter = "";
            StringBuilder attributesSetter = new StringBuilder();

            foreach (var instanceAttribute in setAttributes)
            {
                if (instanceAttribute.Value == null)
                {
                    continue;
                }

                bool attributeProcessed = false;

                foreach (var attributeProperty in attributeProperties)
                {
                    var attributeValue = attributeProperty.GetValue(attributesClassInstance);
                    var nameProperty = attributeProperty.PropertyType.GetProperty("Name");
                    if (instanceAttribute.Name == (string)nameProperty.GetValue(attributeValue))
                    {
                        attributeProcessed = true;
                        // The loop does not stop at the first match, so if several properties
                        // share a name the last one decides the setter.
                        setter = ManifestTemplateConverterUtils.GetAttributeStringSetter(elementVarName, attributeProperty, instanceAttribute) ?? "";
                    }
                }

                if (!attributeProcessed)
                {
                    setter = elementVarName + ".SetCustomAttribute(\"" + instanceAttribute.Name + "\", \"" + instanceAttribute.Value + "\");";
                }

                if (!String.IsNullOrEmpty(setter))
                    attributesSetter.AppendLine(setter);
            }

            return attributesSetter.ToString();
        }

        /// <summary>
        /// Builds one removal statement: ".Attributes.&lt;Property&gt;.Remove();" when the name
        /// matches a typed attribute property, and otherwise RemoveCustomAttribute with the name.
        /// As elsewhere, the last matching property wins.
        /// </summary>
        string GetAttributeRemover(string rootPropertyName, BaseAttribute attribute, BaseElement parentElement)
        {
            string elementPath = GenerateElementPath(rootPropertyName, parentElement);

            object attributesClassInstance = ManifestTemplateConverterUtils.GetAttributesObject(parentElement);
            List<PropertyInfo> attributeProperties = ManifestTemplateConverterUtils.GetAttributeProperties(parentElement);
            string attributeRemover = null;

            bool attributeProcessed = false;

            foreach (var attributeProperty in attributeProperties)
            {
                var attributeValue = attributeProperty.GetValue(attributesClassInstance);
                var nameProperty = attributeProperty.PropertyType.GetProperty("Name");
                if (attribute.Name == (string)nameProperty.GetValue(attributeValue))
                {
                    attributeProcessed = true;
                    attributeRemover = elementPath + ".Attributes." + attributeProperty.Name + ".Remove();";
                }
            }

            if (!attributeProcessed)
            {
                attributeRemover = elementPath + ".RemoveCustomAttribute(\"" + attribute.Name + "\");";
            }

            return attributeRemover;
        }

        /// <summary>
        /// Like the remover, but a typed attribute is written as
        /// ".Attributes.&lt;Property&gt;.Set(value);" using the utility's value formatting, and an
        /// unknown one as SetCustomAttribute with the raw value in quotes.
        /// </summary>
        string GetAttributeSetter(string rootPropertyName, BaseAttribute attribute, BaseElement parentElement)
        {
            string elementPath = GenerateElementPath(rootPropertyName, parentElement);

            object attributesClassInstance = ManifestTemplateConverterUtils.GetAttributesObject(parentElement);
            List<PropertyInfo> attributeProperties = ManifestTemplateConverterUtils.GetAttributeProperties(parentElement);
            string attributeSetter = null;

            bool attributeProcessed = false;

            foreach (var attributeProperty in attributeProperties)
            {
                var attributeValue = attributeProperty.GetValue(attributesClassInstance);
                var nameProperty = attributeProperty.PropertyType.GetProperty("Name");
                if (attribute.Name == (string)nameProperty.GetValue(attributeValue))
                {
                    attributeProcessed = true;
                    string attributePropertyValue = ManifestTemplateConverterUtils.GetAttributeValueString(attribute);
                    attributeSetter = elementPath + ".Attributes." + attributeProperty.Name + ".Set(" + attributePropertyValue + ");";
                }
            }

            if (!attributeProcessed)
            {
                attributeSetter = elementPath + ".SetCustomAttribute(\"" + attribute.Name + "\", \"" + attribute.Value + "\");";
            }

            return attributeSetter;
        }

        /// <summary>
        /// Appends "M" and the static counter, then increments it. For example, "attributes" with
        /// the counter at 7 returns "attributesM7" and leaves the counter at 8.
        /// </summary>
        string GetUniqueVarName(string varName)
        {
            return string.Format("{0}M{1}", varName, s_VarNameCounter++);
        }

        /// <summary>
        /// Null or empty text writes nothing and leaves the blank-line state unchanged, so a
        /// skipped statement cannot produce a doubled separator.
        /// </summary>
        void AppendLine(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            m_Content.AppendLine(text);
            m_LastLineEmpty = false;
        }

        /// <summary>
        /// Repeated calls with no text between them write only one blank line, and a call at the
        /// very start writes none.
        /// </summary>
        void SetEmptyLine()
        {
            if (!m_LastLineEmpty)
                m_Content.AppendLine();
            m_LastLineEmpty = true;
        }

        internal static void ResetVarCounter()
        {
            // Later generated names start again at M0, so names from earlier conversions may
            // repeat.
            s_VarNameCounter = 0;
        }
    }
}
