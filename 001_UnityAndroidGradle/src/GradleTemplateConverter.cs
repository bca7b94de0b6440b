/*
 * Compares two parsed copies of a build template and writes C# script text that edits the stock
 * structure into the customized one. ConvertFile reads and normalizes both files, parses them into
 * the supplied root blocks and passes them to ConvertGradleFile, which walks both trees through
 * ConvertBlock. Within a block, default elements are reconciled before custom ones, removals of
 * each kind come before additions, and ordering dependencies come last. Each step returns an
 * ElementConversionData holding script lines, head declarations, variable names and warning log
 * entries; a step that cannot be expressed marks itself unconverted, so its caller falls back to
 * removing and re-adding. Placeholder markers become script variables declared in the head
 * section, and every generated variable name draws on one static counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NiceIO;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Static, with no state apart from s_VarNameCounter, so generated names keep counting up
    /// across files until ResetVarCounter is called.
    /// </summary>
    internal static class GradleTemplateConverter
    {
        /// <summary>
        /// Incremented by every GetUniqueVarName call and set back to zero only by ResetVarCounter;
        /// it is the sole source of uniqueness for variable names in the generated script.
        /// </summary>
        private static int s_VarNameCounter = 0;

        /// <summary>
        /// Both files are read line by line, normalized by CleanTemplatedValues and parsed into the
        /// caller's root blocks, which are filled in place and then diffed. filePropertyName
        /// becomes the first segment of generated paths: with "x" and a removed default child
        /// exposed as property Child, under a root without its own element property, the line reads
        /// "x.Child.Remove();".
        /// </summary>
        internal static string ConvertFile(string filePropertyName, string originalFilePath, string modifiedFilePath, BaseBlock originalFile, BaseBlock modifiedFile, out List<string> warnings)
        {
            var modifiedFileLines = new NPath(modifiedFilePath).ReadAllLines();
            var originalLines = new NPath(originalFilePath).ReadAllLines();

            // Normalizing happens on raw text before parsing, so the parser sees placeholder
            // markers on lines of their own; both files get the same treatment, so matching
            // content still compares equal after parsing.
            var cleanModifiedFile = CleanTemplatedValues(modifiedFileLines);
            var cleanOriginalFile = CleanTemplatedValues(originalLines);
            // Both parses must finish before ConvertGradleFile runs, because the diff reads
            // DefaultElements, Elements and parents from these populated trees.
            Parser.ParseFile(cleanOriginalFile, originalFile);
            Parser.ParseFile(cleanModifiedFile, modifiedFile);

            return ConvertGradleFile(filePropertyName, originalFile,
                modifiedFile, out warnings);
        }

        /// <summary>
        /// Returns the lines rejoined with AppendLine endings, and any "\n" inserted into a line
        /// turns it into several lines of the result. Example with a placeholder block marker M: "M
        /// foo" becomes "\nM\n foo", and trimming the outer newlines leaves "M\n foo", which is M
        /// alone on one line and " foo" on the next.
        /// </summary>
        private static string CleanTemplatedValues(string[] textLines)
        {
            var sb = new StringBuilder();
            // Remove unused templated elements
            foreach (var line in textLines)
            {
                var currLine = line;
                // Matches are searched in the untouched input line, while the replacements below
                // apply to currLine, which earlier iterations may already have split.
                var templatedObjectsInLine = TemplatedSnippets.TemplatedBlocks.Where(tv => line.Contains(tv)).ToList();
                foreach (var templatedObject in templatedObjectsInLine)
                {
                    // A line that already consists of nothing but the marker is kept as it is.
                    if (currLine.Equals(templatedObject))
                        continue;
                    currLine = currLine.Replace(templatedObject, $"\n{templatedObject}\n");
                    // Only newline characters at the ends are trimmed, so a marker at the start or
                    // end of the line creates no empty line, while surrounding spaces stay in
                    // place.
                    currLine = currLine.Trim('\n');
                }

                var signConfigString = "**SIGNCONFIG**";
                // The signing marker only gets a newline in front of it, not after: "a
                // **SIGNCONFIG**" becomes "a \n**SIGNCONFIG**". Indentation before the marker also
                // counts as not starting with it, so an indented marker is split off its leading
                // spaces the same way.
                if (currLine.Contains(signConfigString) && !currLine.StartsWith(signConfigString))
                    currLine = currLine.Replace(signConfigString, $"\n{signConfigString}");
                // Markers listed as unused are deleted from the line, keeping any other text on
                // it, so they never reach the parser.
                foreach (var unusedTemplatedBlock in TemplatedSnippets.UnusedTemplatedNames)
                    currLine = currLine.Replace(unusedTemplatedBlock, String.Empty);
                sb.AppendLine(currLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the final script text from the root comparison, putting head declarations first
        /// and the body second, and returns the collected log messages as warnings. Throws when
        /// even the whole-file fallback cannot be generated.
        /// </summary>
        internal static string ConvertGradleFile(string filePropertyName, BaseBlock originalFile, BaseBlock modifiedFile,
            out List<string> warnings)
        {
            // The root data has no parent; each nested ElementConversionData is created under it
            // and merged back with AddConversionData.
            var rootConversionData = new ElementConversionData(null);
            var defaultBlockConversionData = ConvertDefaultBlock(rootConversionData, filePropertyName, originalFile, modifiedFile);
            // When the structural diff fails anywhere inside, the root is rewritten wholesale
            // instead: one Remove line for the original, followed by add lines that rebuild the
            // modified tree from scratch.
            if (!defaultBlockConversionData.Converted)
            {
                // Try handling it as a default element
                var removeDefaultBlockConversionData = HandleRemovedDefaultElement(rootConversionData, filePropertyName, originalFile);
                if (!removeDefaultBlockConversionData.Converted)
                    throw new Exception($"Failed generating \"remove\" script for element: {originalFile.GetName()}");

                // The remove data is merged before the add data, so the generated script deletes
                // the old root before recreating it.
                rootConversionData.AddConversionData(removeDefaultBlockConversionData);

                var addDefaultBlockConversionData = HandleAddedDefaultElement(rootConversionData, filePropertyName, modifiedFile);
                if (!addDefaultBlockConversionData.Converted)
                    throw new Exception($"Failed generating \"add\" script for element: {originalFile.GetName()}");

                rootConversionData.AddConversionData(addDefaultBlockConversionData);
            }
            // The structural result is merged only when the diff succeeded.
            else
                rootConversionData.AddConversionData(defaultBlockConversionData);

            var sb = new StringBuilder();
            // Head content holds the declarations that capture placeholder values. Emitting it
            // before the body means those values are read before any edit line runs, and the extra
            // newline separates the two sections.
            if (rootConversionData.HeadContent.Length > 0)
                sb.Append($"{rootConversionData.HeadContent}\n");

            sb.Append(rootConversionData.Content);

            rootConversionData.GetLog();
            warnings = new List<string>();
            // Each log entry becomes one warning with a fixed prefix; an empty log gives an empty
            // list, not null.
            foreach (var log in rootConversionData.GetLog())
                warnings.Add($"[Template Upgrader] {log}");
            return sb.ToString();
        }

        /// <summary>
        /// Always succeeds and emits a single Remove call. The element's property name is appended
        /// to the path only when GetElementProperty finds one; otherwise Remove is called on
        /// parentPath itself.
        /// </summary>
        private static ElementConversionData HandleRemovedDefaultElement(ElementConversionData parentConversionData,
            string parentPath, BaseElement removedElement)
        {
            var elementConversionData = new ElementConversionData(parentConversionData);
            var removedElementProperty = GradleUtils.GetElementProperty(removedElement);
            var path = removedElementProperty != null ? $"{parentPath}.{removedElementProperty.Name}" : parentPath;
            elementConversionData.AppendLine($"{path}.Remove();");
            elementConversionData.Converted = true;
            return elementConversionData;
        }

        /// <summary>
        /// Emits script that recreates a default element from the modified tree. Blocks with raw
        /// text and plain elements become one SetRaw call, blocks without raw text recurse through
        /// their children, and properties go to HandleAddedDefaultProperty. Converted starts as
        /// true, and only a failing child or property step turns it false.
        /// </summary>
        private static ElementConversionData HandleAddedDefaultElement(ElementConversionData parentConversionData,
            string parentPath, BaseElement addedElement)
        {
            var elementConversionData = new ElementConversionData(parentConversionData);
            var addedElementProperty = GradleUtils.GetElementProperty(addedElement);
            // This path serves blocks and plain elements; the property branch below passes
            // parentPath instead, because HandleAddedDefaultProperty appends the property name
            // itself.
            var path = addedElementProperty != null ? $"{parentPath}.{addedElementProperty.Name}" : parentPath;
            elementConversionData.Converted = true;
            ElementConversionData converted = null;

            var block = addedElement as BaseBlock;
            if(block != null)
            {
                if (block.RawValue != null)
                {
                    string value;
                    string templatedValueName;
                    // For a placeholder, the marker inside the generated string literal is
                    // replaced by the variable name in braces, so the script inserts the value
                    // captured in the head section; otherwise the literal is used verbatim.
                    // Example: raw text M with variable templatedValueG4 yields a literal where M
                    // now reads {templatedValueG4}.
                    if (!TryGetTemplatedValue(elementConversionData, block.RawValue, out value, out templatedValueName))
                        value = GradleUtils.GetRawValueBlock(addedElement.RawValue);
                    else
                        value = GradleUtils.GetRawValueBlock(addedElement.RawValue).Replace(templatedValueName, $"{{{value}}}");

                    elementConversionData.AppendBlock($"{path}.SetRaw({value});");
                    // Returning here skips the child recursion, because the raw text already
                    // describes the whole block body.
                    return elementConversionData;
                }
                else
                    ConvertAddedChildElements(elementConversionData, path, block);
            }

            var element = addedElement as Element;
            if (element != null)
            {
                string value;
                string templatedValueName;
                // TryGetTemplatedValue trims its input first, so RawValue must be non-null for a
                // plain element reaching this point.
                if (!TryGetTemplatedValue(elementConversionData, element.RawValue, out value, out templatedValueName))
                    value = GradleUtils.GetRawValueBlock(addedElement.RawValue);
                else
                    value = GradleUtils.GetRawValueBlock(addedElement.RawValue).Replace(templatedValueName, $"{{{value}}}");

                elementConversionData.AppendBlock($"{path}.SetRaw({value});");
                return elementConversionData;
            }

            var prop = addedElement as BaseProperty;
            if (prop != null)
            {
                // parentPath rather than path is passed, because the property handler builds its
                // own path from the property name.
                converted = HandleAddedDefaultProperty(elementConversionData, parentPath, prop);
                // HandleAddedDefaultProperty marks its result converted on every path that
                // completes, so in practice the result is merged here.
                if (converted != null && !converted.Converted)
                    elementConversionData.Converted = false;
                else if(converted != null)
                    elementConversionData.AddConversionData(converted);
            }
            return elementConversionData;
        }

        /// <summary>
        /// Emits a Set or SetRaw line for a default property. Without raw text, a placeholder in
        /// the GetRaw output forces SetRaw with the substituted literal, while an ordinary value
        /// uses Set with the string from GetPropertyValueString. With raw text, SetRaw is used, and
        /// a non-default assignment form is passed as a second argument. Always ends converted.
        /// </summary>
        private static ElementConversionData HandleAddedDefaultProperty(ElementConversionData parentConversionData,
            string parentPath, BaseProperty addedElement)
        {
            var elementConversionData = new ElementConversionData(parentConversionData);
            // GetElementProperty must return a property here, because its Name is read on every
            // branch below.
            var addedElementProperty = GradleUtils.GetElementProperty(addedElement);
            var assignString = String.Empty;
            // The assignment argument is built only when it differs from the property's default,
            // so the usual output is "p.Name.SetRaw(v);" and the variant form is "p.Name.SetRaw(v,
            // a);" with a taken from GetAssignString. The Set branch and the placeholder SetRaw
            // branch never use it.
            if (addedElement.Assign != addedElement.DefaultAssign)
                assignString = $", {GradleTemplateConverterUtils.GetAssignString(addedElement.Assign)}";
            if (addedElement.RawValue == null)
            {
                var addedElementRawValue = addedElement.GetRaw();
                string rawValue;
                string templatedValueName;
                if (!TryGetTemplatedValue(elementConversionData, addedElementRawValue, out rawValue, out templatedValueName))
                {
                    rawValue = GradleUtils.GetPropertyValueString(addedElement);
                    elementConversionData.AppendLine($"{parentPath}.{addedElementProperty.Name}.Set({rawValue});");
                }
                else
                {
                    rawValue = GradleUtils.GetRawValueBlock(addedElementRawValue).Replace(templatedValueName, $"{{{rawValue}}}");
                    elementConversionData.AppendLine($"{parentPath}.{addedElementProperty.Name}.SetRaw({rawValue});");
                }
            }
            else
            {
                string value;
                string templatedValueName;
                if (!TryGetTemplatedValue(elementConversionData, addedElement.RawValue, out value, out templatedValueName))
                    value = GradleUtils.GetRawValueBlock(addedElement.RawValue);
                else
                    value = GradleUtils.GetRawValueBlock(addedElement.RawValue).Replace(templatedValueName, $"{{{value}}}");

                elementConversionData.AppendLine($"{parentPath}.{addedElementProperty.Name}.SetRaw({value}{assignString});");
            }

            elementConversionData.Converted = true;
            return elementConversionData;
        }

        /// <summary>
        /// Emits script that deletes a custom element. Placeholder markers go to the two templated
        /// removers, which handle the whole region a marker stands for. Any other element is
        /// reached through a variable: one the parent data already declared is reused, otherwise a
        /// new getter is declared.
        /// </summary>
        private static ElementConversionData HandleRemovedCustomElement(ElementConversionData parentConversionData,
            string parentPath, BaseElement removedElement, BaseBlock parentElement)
        {
            var elementConversionData = new ElementConversionData(parentConversionData);

            string blockName;
            // Handle templated blocks
            if(TemplatedSnippets.TryGetTemplatedBlock(removedElement.GetRaw().Trim(), out blockName))
            {
                RemoveTemplatedBlock(elementConversionData, removedElement);
                elementConversionData.Converted = true;
                return elementConversionData;
            }

            if (TemplatedSnippets.TryGetTemplatedRawElement(removedElement.GetRaw().Trim(), out blockName))
            {
                RemoveTemplatedElement(elementConversionData, removedElement);
                elementConversionData.Converted = true;
                return elementConversionData;
            }

            string elementDefined;
            // Reusing a variable that the parent already declared for this element avoids a second
            // getter line for it.
            if (!parentConversionData.TryGetVariable(removedElement, out elementDefined))
            {
                // Variable is not in parent. Search new one, if not found the conversion fails
                if (!TryGetCustomElementGetter(elementConversionData, out elementDefined, parentPath, removedElement,
                    parentElement))
                {
                    elementConversionData.Converted = false;
                    return elementConversionData;
                }
            }

            elementConversionData.AppendLine($"{elementDefined}.Remove();");
            elementConversionData.Converted = true;
            return elementConversionData;
        }

        /// <summary>
        /// Emits script that creates a custom element and attaches it under parentPath, then adds a
        /// block's children under the new variable. The variable is registered before any line is
        /// written, so lookups through this data can find it.
        /// </summary>
        private static ElementConversionData HandleAddedCustomElement(ElementConversionData parentConversionData,
            string parentPath, BaseElement addedElement)
        {
            var elementConversionData = new ElementConversionData(parentConversionData);
            var addedElementVarName = GetUniqueVarName("element");

            elementConversionData.AddVariable(addedElement, addedElementVarName);

            // A parent-supplied adder expression both creates and attaches the element, so it
            // needs no constructor or AddElement line. The expression is appended to parentPath,
            // as in "var elementG2 = p.<adder>;".
            var customElementAdder = addedElement.Parent.GetCustomElementAdder(addedElement);
            if (customElementAdder != null)
            {
                elementConversionData.AppendLine($"var {addedElementVarName} = {parentPath}.{customElementAdder};");
                elementConversionData.Converted = true;
            }
            // Properties end here: with an adder the line is already written, and without one
            // nothing is emitted and Converted keeps the value it had.
            if (addedElement is BaseProperty)
                return elementConversionData;


            if (customElementAdder == null)
            {
                string value;
                string templatedValueName;
                if (!TryGetTemplatedValue(elementConversionData, addedElement.GetRaw(), out value,
                    out templatedValueName))
                    value = GradleUtils.GetRawValueBlock(addedElement.GetRaw());
                else
                    value = GradleUtils.GetRawValueBlock(addedElement.GetRaw())
                        .Replace(templatedValueName, $"{{{value}}}");

                // Plain elements are built by GetCustomElementConstructor from the value literal.
                // Other kinds get a class constructor and, when they carry raw text, a separate
                // SetRaw call.
                if (addedElement is Element element)
                    elementConversionData.AppendLine(
                        GradleTemplateConverterUtils.GetCustomElementConstructor(element, addedElementVarName, value));
                else
                {
                    elementConversionData.AppendLine(
                        GradleTemplateConverterUtils.GetClassConstructor(addedElement, addedElementVarName));
                    if (addedElement.RawValue != null)
                        elementConversionData.AppendLine($"{addedElementVarName}.SetRaw({value});");
                }

                // Only elements built by a constructor need this explicit attach, because
                // adder-created elements are attached by the adder call.
                elementConversionData.AppendLine($"{parentPath}.AddElement({addedElementVarName});");
                elementConversionData.Converted = true;
            }

            // Children are added after their parent exists, using its variable as their path.
            // ConvertAddedChildElements returns at once for blocks with raw text, which matches
            // the SetRaw above.
            if (addedElement is BaseBlock addedBlock)
                ConvertAddedChildElements(elementConversionData, addedElementVarName, addedBlock);

            return elementConversionData;
        }

        /// <summary>
        /// Emits removal of the elements that a placeholder block marker stands for. Most markers
        /// also log a warning and remove through a fresh variable with a null-conditional call, so
        /// the script tolerates the region being absent. The packaging marker is removed directly,
        /// with no warning and no variable.
        /// </summary>
        private static void RemoveTemplatedBlock(ElementConversionData elementConversionData, BaseElement removedElement)
        {
            var rawElementValue = removedElement.GetRaw().Trim();
            string templatedBlock;
            if (!TemplatedSnippets.TryGetTemplatedBlock(rawElementValue, out templatedBlock))
                throw new ArgumentException($"Unknown templated block value: {rawElementValue}");

            string varName = null;
            switch (rawElementValue)
            {
                case "**PACKAGING_OPTIONS**":
                    elementConversionData.AppendLine(
                        "// Removing elements corresponding to **PACKAGING_OPTIONS** in the template");
                    elementConversionData.AppendLine($"{templatedBlock}.Remove();");
                    return;
                // These cases only choose a readable prefix for the variable; the lines emitted
                // after the switch are the same for all of them.
                case "**IL_CPP_BUILD_SETUP**":
                    varName = GetUniqueVarName("ilCppBuildSetup");
                    break;
                case "**SOURCE_BUILD_SETUP**":
                    varName = GetUniqueVarName("sourceBuildSetup");
                    break;
                case "**EXTERNAL_SOURCES**":
                    varName = GetUniqueVarName("externalSources");
                    break;
                case "**SPLITS**":
                    varName = GetUniqueVarName("splits");
                    break;
                case "**SPLITS_VERSION_CODE**":
                    varName = GetUniqueVarName("splitsVersionCode");
                    break;
                case "**LAUNCHER_SOURCE_BUILD_SETUP**":
                    varName = GetUniqueVarName("launcherSourceBuildSetup");
                    break;
                case "**GOOGLE_PLAY_DEPENDENCIES**":
                    varName = GetUniqueVarName("googlePlayDependencies");
                    break;
                // A marker that TryGetTemplatedBlock accepts but this switch does not list throws
                // instead of producing script.
                default:
                    throw new ArgumentException($"Unknown templated block value: {rawElementValue}");
            }

            elementConversionData.AppendLog($"Removing elements corresponding to {rawElementValue} in the template. Make sure this was intentional.");
            elementConversionData.AppendLine($"// Removing elements corresponding to {rawElementValue} in the template");
            elementConversionData.AppendLine($"var {varName} = {templatedBlock};");
            elementConversionData.AppendLine($"{varName}?.Remove();");
        }

        /// <summary>
        /// Emits removal of what a placeholder raw-element marker stands for, without any log
        /// entry. Four markers map to collections, which a generated foreach removes one by one;
        /// three map to a single element, removed with a null-conditional call. Any other marker
        /// throws.
        /// </summary>
        private static void RemoveTemplatedElement(ElementConversionData elementConversionData, BaseElement removedElement)
        {
            var rawElementValue = removedElement.GetRaw().Trim();
            string rawElement;
            if (!TemplatedSnippets.TryGetTemplatedRawElement(rawElementValue, out rawElement))
                throw new ArgumentException($"Unknown templated block value: {rawElementValue}");

            switch (rawElementValue)
            {
                case "**DEPS**":
                case "**ADDITIONAL_PROPERTIES**":
                case "**INCLUDES**":
                case "**APPLY_PLUGINS**":
                    elementConversionData.AppendLine($"// Removing elements corresponding to {rawElementValue} in the template");
                    // The generated loop variable is always named element, which C# scopes to its
                    // loop, so several such loops in one script do not clash.
                    var variableName = GetUniqueVarName("elements");
                    elementConversionData.AppendLine($"var {variableName} = {rawElement};");
                    elementConversionData.AppendLine($"foreach(var element in {variableName})");
                    elementConversionData.AppendLine($"    element.Remove();");
                    break;
                case "**PLAY_ASSET_PACKS**":
                case "**BUILD_SCRIPT_DEPS**":
                case "**SIGNCONFIG**":
                    elementConversionData.AppendLine($"// Removing elements corresponding to {rawElementValue} in the template");
                    elementConversionData.AppendLine($"{rawElement}?.Remove();");
                    break;
                default:
                    throw new ArgumentException($"Unknown templated element value: {rawElementValue}");
            }
        }

        /// <summary>
        /// Produces a script variable that refers to an existing custom element and writes its
        /// declaration into elementConversionData. The checks run in this order: an already
        /// registered variable, a placeholder block marker, a plain element matched by raw text,
        /// then a block or property matched by name when that name is unique among its siblings and
        /// by raw text otherwise. Every path returns true or throws.
        /// </summary>
        private static bool TryGetCustomElementGetter(ElementConversionData elementConversionData, out string elementVar,
            string parentPath, BaseElement customElement, BaseBlock parentElement)
        {
            elementVar = null;
            if (elementConversionData.TryGetVariable(customElement, out elementVar))
                return true;

            // The name is registered before its declaration is written, so a repeated call for the
            // same element in this data returns it through the lookup above.
            elementVar = GetUniqueVarName("element");
            elementConversionData.AddVariable(customElement, elementVar);

            string templatedExpression;
            // Some raw-element markers map to collections, as RemoveTemplatedElement shows, so
            // none of them is bound to a single variable here and the call throws.
            if(TemplatedSnippets.TryGetTemplatedRawElement(customElement.GetRaw().Trim(), out templatedExpression))
                throw new Exception($"Cannot handle templated value as a single variable: {customElement.GetRaw().Trim()}");

            var rawValue = customElement.GetRaw().Trim();
            string variableGetter;
            if (TemplatedSnippets.TryGetTemplatedBlock(rawValue, out variableGetter))
            {
                string existingVariable;
                // A block marker already captured in this data reuses that variable, so one
                // placeholder region is declared only once.
                if (elementConversionData.TryGetTemplateVariable(rawValue, out existingVariable))
                {
                    elementVar = existingVariable;
                    return true;
                }
                elementConversionData.AppendLine($"var {elementVar} = {variableGetter};");
                elementConversionData.AddTemplateVariable(rawValue, elementVar);
                return true;
            }

            if(customElement is Element)
            {
                string value;
                string templatedValue;
                if (!TryGetTemplatedValue(elementConversionData, customElement.RawValue, out value, out templatedValue))
                    value = GradleUtils.GetRawValueBlock(customElement.RawValue);
                else
                    value = GradleUtils.GetRawValueBlock(customElement.RawValue).Replace(templatedValue, $"{{{value}}}");

                // The generated lookup uses First, so the script throws when it runs if no element
                // has exactly that raw text.
                elementConversionData.AppendLine(
                    $"var {elementVar} = {parentPath}.GetElements().First(e => e.GetRaw() == {value});");
                return true;
            }

            switch (customElement)
            {
                // Parse blocks
                case BaseBlock customBlock:
                    var customBlockType = customBlock.GetType().Name;

                    var nonEmptyCustomBlocks = customBlock.Parent.AllNonEmptyElements();
                    // Name matching is used only when no other non-empty sibling block has the
                    // same name. If two blocks are both named "a", the lookup compares full raw
                    // text instead, so that the intended one is picked. The cast uses the runtime
                    // type name of the parsed block.
                    if (!nonEmptyCustomBlocks.Any(e => e is BaseBlock block && block.GetName() == customBlock.GetName() && block != customBlock))
                        elementConversionData.AppendLine($"var {elementVar} = ({customBlockType})" +
                                                        $"{parentPath}.GetElements().First(e => e is BaseBlock block && block.GetName() == \"{customBlock.GetName()}\");");
                    else
                        elementConversionData.AppendLine($"var {elementVar} = ({customBlockType})" +
                                                        $"{parentPath}.GetElements().First(e => e is BaseBlock block && block.GetRaw() == {GradleUtils.GetRawValueBlock(customElement.GetRaw())});");
                    break;
                // Parse properties
                case BaseProperty customProperty:
                {
                    // A getter supplied by the parent block takes precedence over searching its
                    // elements.
                    var parentGetterMethod = parentElement.GetCustomElementGetter(customProperty);
                    if (parentGetterMethod != null)
                    {
                        elementConversionData.AppendLine($"var {elementVar} = {parentPath}.{parentGetterMethod};");
                        return true;
                    }

                    var nonEmptyCustomProps = customProperty.Parent.AllNonEmptyElements();
                    // Same uniqueness rule as for blocks: the property is matched by name when
                    // that name is unique among non-empty siblings, and by raw text otherwise.
                    if (!nonEmptyCustomProps.Any(e => e is BaseProperty property && property.GetName() == customProperty.GetName() && property != customProperty))
                        elementConversionData.AppendLine($"var {elementVar} = {parentPath}.GetElements()" +
                                                        $".First(e => e is BaseProperty property && property.GetName() == \"{customProperty.GetName()}\");");
                    else
                        elementConversionData.AppendLine($"var {elementVar} = {parentPath}.GetElements()" +
                                                        $".First(e => e is BaseProperty property && property.GetRaw() == {GradleUtils.GetRawValueBlock(customProperty.GetRaw())});");
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Core diff of one block pair, writing edits against elementPath. Two shortcuts come
        /// first: a block emptied in the modified copy is removed, and a block defined by raw text
        /// is replaced as a whole when its text differs. Otherwise the original-to-modified map
        /// drives four passes (default removed or changed, default added, custom removed or
        /// changed, custom added) and then a dependency pass. Any failing step returns at once with
        /// Converted false, so the caller can fall back.
        /// </summary>
        private static ElementConversionData ConvertBlock(ElementConversionData parentConversionData, string elementPath,
            BaseBlock originalParentElement, BaseBlock modifiedParentElement)
        {
            var elementConversionData = new ElementConversionData(parentConversionData);

            // An emptied block is removed as a whole, and its children are not removed one by one.
            if (!originalParentElement.IsEmpty() && modifiedParentElement.IsEmpty())
            {
                elementConversionData.AppendLine($"{elementPath}.Remove();");
                elementConversionData.Converted = true;
                return elementConversionData;
            }

            // Raw text covers the whole body, so no child is compared; an unchanged raw block
            // emits no lines but still counts as converted.
            if(modifiedParentElement.RawValue != null)
            {
                if(originalParentElement.GetRaw() != modifiedParentElement.GetRaw())
                    elementConversionData.AppendBlock($"{elementPath}.SetRaw({GradleUtils.GetRawValueBlock(modifiedParentElement.GetRaw())});");
                elementConversionData.Converted = true;
                return elementConversionData;
            }

            // The map is indexed directly below, so it must hold a key for every non-empty
            // original element; a null value marks an original element with no counterpart in the
            // modified copy.
            var originalComparedWithModifiedMap = GradleTemplateConverterUtils.MapOriginalToModified(elementConversionData, originalParentElement, modifiedParentElement);

            // Check if default elements were removed
            foreach (var originalDefaultElement in originalParentElement.DefaultElements)
            {
                // Empty default elements are skipped and never looked up in the map.
                if (originalDefaultElement.IsEmpty())
                    continue;

                var modifiedElementToCompare = originalComparedWithModifiedMap[originalDefaultElement];
                if (modifiedElementToCompare != null)
                {
                    if (originalDefaultElement.GetRaw() == modifiedElementToCompare.GetRaw())
                        continue;

                    // A changed default element is converted in place first; only if that fails is
                    // it rewritten as a remove followed by an add of the modified version.
                    var convertedElement = ConvertDefaultElement(elementConversionData, elementPath,
                        originalDefaultElement, modifiedElementToCompare);
                    if (convertedElement.Converted)
                    {
                        elementConversionData.AddConversionData(convertedElement);
                        continue;
                    }

                    var removeDefaultElementConversion = HandleRemovedDefaultElement(elementConversionData,
                        elementPath, originalDefaultElement);
                    if (!removeDefaultElementConversion.Converted)
                    {
                        elementConversionData.Converted = false;
                        return elementConversionData;
                    }

                    elementConversionData.AddConversionData(removeDefaultElementConversion);

                    var addDefaultElementConversion = HandleAddedDefaultElement(elementConversionData, elementPath,
                        modifiedElementToCompare);
                    if (!addDefaultElementConversion.Converted)
                    {
                        elementConversionData.Converted = false;
                        return elementConversionData;
                    }

                    elementConversionData.AddConversionData(addDefaultElementConversion);
                    continue;
                }

                // No counterpart means the default element was deleted in the modified copy.
                var removedDefaultElementConvertedData = HandleRemovedDefaultElement(elementConversionData,
                    elementPath, originalDefaultElement);
                if (!removedDefaultElementConvertedData.Converted)
                {
                    elementConversionData.Converted = false;
                    return elementConversionData;
                }

                elementConversionData.AddConversionData(removedDefaultElementConvertedData);
            }

            // Check if default elements were added
            foreach (var modifiedDefaultElement in modifiedParentElement.DefaultElements)
            {
                if (modifiedDefaultElement.IsEmpty())
                    continue;

                // A modified element that appears as a map value was already handled through its
                // original counterpart, so only unmatched elements count as additions.
                var containsModifiedDefaultElement = originalComparedWithModifiedMap.ContainsValue(modifiedDefaultElement);
                if (containsModifiedDefaultElement)
                    continue;

                var addedDefaultElementConvertedData =
                    HandleAddedDefaultElement(elementConversionData, elementPath, modifiedDefaultElement);
                if (!addedDefaultElementConvertedData.Converted)
                {
                    elementConversionData.Converted = false;
                    return elementConversionData;
                }

                elementConversionData.AddConversionData(addedDefaultElementConvertedData);
            }

            // Check if custom elements were removed
            foreach (var customOriginalElement in originalParentElement.Elements)
            {
                if (customOriginalElement.IsEmpty())
                    continue;

                var comparedModifiedElement = originalComparedWithModifiedMap[customOriginalElement];
                if (comparedModifiedElement != null)
                {
                    if (customOriginalElement.GetRaw() == comparedModifiedElement.GetRaw())
                        continue;

                    // A changed custom element is converted in place when possible; if that fails,
                    // or if the element has no counterpart, execution falls through and the
                    // original is removed.
                    var convertedElement = ConvertCustomElement(elementConversionData, elementPath, customOriginalElement,
                        comparedModifiedElement);
                    if (convertedElement.Converted)
                    {
                        elementConversionData.AddConversionData(convertedElement);
                        continue;
                    };
                }

                var removedCustomElementConvertedData = HandleRemovedCustomElement(elementConversionData,
                    elementPath, customOriginalElement, originalParentElement);
                if (!removedCustomElementConvertedData.Converted)
                {
                    elementConversionData.Converted = false;
                    return elementConversionData;
                }

                elementConversionData.AddConversionData(removedCustomElementConvertedData);
            }

            // Check if custom elements were added
            foreach (var customModifiedElement in modifiedParentElement.Elements)
            {
                if (customModifiedElement.IsEmpty())
                    continue;

                var containsModifiedCustomElement = originalComparedWithModifiedMap.ContainsValue(customModifiedElement);
                if (containsModifiedCustomElement)
                    continue;

                var addedCustomElementConvertedData =
                    HandleAddedCustomElement(elementConversionData, elementPath, customModifiedElement);
                if (!addedCustomElementConvertedData.Converted)
                {
                    elementConversionData.Converted = false;
                    return elementConversionData;
                }

                elementConversionData.AddConversionData(addedCustomElementConvertedData);
            }

            // Dependencies are handled only after all element edits above have been emitted, using
            // the modified tree and the same map.
            var dependenciesConvertedData = ConvertElementDependencies(elementConversionData, elementPath,
                modifiedParentElement, originalComparedWithModifiedMap);
            if (!dependenciesConvertedData.Converted)
            {
                elementConversionData.Converted = false;
                return elementConversionData;
            }

            elementConversionData.AddConversionData(dependenciesConvertedData);
            elementConversionData.Converted = true;
            return elementConversionData;
        }

        /// <summary>
        /// Appends the block's property name to the path when it has one, diffs the block, and
        /// marks the result with SetEmptyLine before returning it.
        /// </summary>
        private static ElementConversionData ConvertDefaultBlock(ElementConversionData parentConversionData,
            string parentPath, BaseBlock originalParentElement, BaseBlock modifiedParentElement)
        {
            var elementProperty = GradleUtils.GetElementProperty(originalParentElement);
            var elementPath = elementProperty != null ? $"{parentPath}.{elementProperty.Name}" : parentPath;
            var convertBlock = ConvertBlock(parentConversionData, elementPath, originalParentElement, modifiedParentElement);
            convertBlock.SetEmptyLine();
            return convertBlock;
        }

        /// <summary>
        /// Diffs a custom block reached through a variable. The getter declaration goes into
        /// elementConversionData, while ConvertBlock runs with parentConversionData as its parent
        /// and is merged in afterwards. If the diff fails or emits no lines, the whole result,
        /// getter declaration included, is replaced with fresh empty data, so an unchanged block
        /// leaves no variable behind.
        /// </summary>
        private static ElementConversionData ConvertCustomBlock(ElementConversionData parentConversionData,
            string parentPath, BaseBlock originalParentElement, BaseBlock modifiedParentElement)
        {
            var elementConversionData = new ElementConversionData(parentConversionData);
            string customElementPath;
            if (TryGetCustomElementGetter(elementConversionData, out customElementPath, parentPath, originalParentElement, originalParentElement.Parent))
            {
                var converted = ConvertBlock(parentConversionData, customElementPath, originalParentElement, modifiedParentElement);
                elementConversionData.AddConversionData(converted);
                // Only Content is tested, so a diff that produced nothing but head declarations
                // also counts as empty and is discarded.
                if (string.IsNullOrEmpty(converted.Content.ToString()) || !converted.Converted)
                    elementConversionData = new ElementConversionData(parentConversionData);
                elementConversionData.Converted = converted.Converted;
                return elementConversionData;
            }

            elementConversionData.Converted = false;
            elementConversionData.SetEmptyLine();
            return elementConversionData;
        }

        /// <summary>
        /// Equal raw text gives a converted result with no lines. A changed default property is
        /// written as a set of the modified value over the old one, so no Remove line is emitted. A
        /// property that is not among its parent's default elements throws.
        /// </summary>
        private static ElementConversionData ConvertDefaultProperty(ElementConversionData parentConversionData,
            string parentPath, BaseProperty originalElement, BaseProperty modifiedElement)
        {
            var elementConversionData = new ElementConversionData(parentConversionData);
            if (originalElement.GetRaw() == modifiedElement.GetRaw())
            {
                elementConversionData.Converted = true;
                return elementConversionData;
            }

            if (originalElement.Parent.DefaultElements.Contains(originalElement))
            {
                var handleAddedProperty =
                    HandleAddedDefaultProperty(elementConversionData, parentPath, modifiedElement);
                if (!handleAddedProperty.Converted)
                {
                    elementConversionData.Converted = false;
                    return elementConversionData;
                }
                elementConversionData.AddConversionData(handleAddedProperty);
            }
            else
                throw new Exception(
                    $"Expected default property when converting template. Got \"{originalElement}\" in parent \"{parentPath}\"");
            elementConversionData.Converted = true;
            return elementConversionData;
        }

        /// <summary>
        /// When the raw text differs, the modified property is added through
        /// HandleAddedCustomElement, and no remove is emitted here. If that add is not marked
        /// converted, this returns false and ConvertBlock emits a removal of the original instead.
        /// A property that is not among its parent's custom Elements throws.
        /// </summary>
        private static ElementConversionData ConvertCustomProperty(ElementConversionData parentConversionData, string parentPath,
            BaseProperty originalElement, BaseProperty modifiedElement)
        {
            var elementConversionData = new ElementConversionData(parentConversionData);
            if (originalElement.GetRaw() == modifiedElement.GetRaw())
            {
                elementConversionData.Converted = true;
                return elementConversionData;
            }

            if (originalElement.Parent.Elements.Contains(originalElement))
            {
                var handleAddedProperty =
                    HandleAddedCustomElement(elementConversionData, parentPath, modifiedElement);
                if (!handleAddedProperty.Converted)
                {
                    elementConversionData.Converted = false;
                    return elementConversionData;
                }

                elementConversionData.AddConversionData(handleAddedProperty);
            }

            else
                throw new Exception(
                    $"Expected custom property when converting template. Got \"{originalElement}\" in parent \"{parentPath}\"");

            elementConversionData.Converted = true;
            return elementConversionData;

        }

        /// <summary>
        /// Dispatches a default element pair by kind, checking blocks first and then properties. A
        /// pair of plain elements, or two different kinds, throws.
        /// </summary>
        private static ElementConversionData ConvertDefaultElement(ElementConversionData parentConversionData,
            string parentPath, BaseElement originalParentElement, BaseElement modifiedParentElement)
        {
            if (originalParentElement is BaseBlock originalBlock && modifiedParentElement is BaseBlock modifiedBlock)
                return ConvertDefaultBlock(parentConversionData, parentPath, originalBlock, modifiedBlock);
            if (originalParentElement is BaseProperty originalProperty && modifiedParentElement is BaseProperty modifiedProperty)
                return ConvertDefaultProperty(parentConversionData, parentPath, originalProperty, modifiedProperty);
            if (originalParentElement is Element originalElement && modifiedParentElement is Element)
                throw new Exception(
                    $"Unexpected custom element ({originalElement}) when converting default elements");
            throw new Exception(
                $"Trying to convert elements with different types. Original element: {originalParentElement}, modified element: {modifiedParentElement}");
        }

        /// <summary>
        /// Blocks and properties are diffed. A changed plain element is handled as an add of the
        /// modified element, and if that add fails, the caller removes the original. Two different
        /// kinds throw.
        /// </summary>
        private static ElementConversionData ConvertCustomElement(ElementConversionData parentConversionData,
            string parentPath, BaseElement originalParentElement, BaseElement modifiedParentElement)
        {
            if (originalParentElement is BaseBlock originalBlock && modifiedParentElement is BaseBlock modifiedBlock)
                return ConvertCustomBlock(parentConversionData, parentPath, originalBlock, modifiedBlock);
            if (originalParentElement is BaseProperty originalProperty && modifiedParentElement is BaseProperty modifiedProperty)
                return ConvertCustomProperty(parentConversionData, parentPath, originalProperty, modifiedProperty);
            if (originalParentElement is Element && modifiedParentElement is Element modifiedElement)
                return HandleAddedCustomElement(parentConversionData, parentPath, modifiedElement);
            throw new Exception(
                $"Trying to convert elements with different types. Original element: {originalParentElement}, modified element: {modifiedParentElement}");
        }

        /// <summary>
        /// Reconciles ordering dependencies for each non-empty element of the modified block. A
        /// dependency is added when it has no original counterpart or when its counterpart was not
        /// a dependency of the original element; one is removed when its counterpart exists but is
        /// no longer a dependency. Getter declarations go straight into the data, while removal and
        /// addition lines are buffered and appended at the end, all removals before all additions.
        /// </summary>
        private static ElementConversionData ConvertElementDependencies(
            ElementConversionData parentConversionData, string parentPath, BaseBlock modifiedParentElement,
            Dictionary<BaseElement, BaseElement> elementsMap)
        {

            var elementConversionData = new ElementConversionData(parentConversionData);

            var removedDependenciesSB = new StringBuilder();
            var addedDependenciesSB = new StringBuilder();

            var modifiedElements = modifiedParentElement.AllNonEmptyElements().ToList();
            foreach (var modifiedElement in modifiedElements)
            {
                var removedDependencies = new List<BaseElement>();
                // Each dependency ID is resolved among the element's non-empty siblings with
                // First, so an ID that matches no such sibling throws InvalidOperationException.
                var modifiedElementDependencies = modifiedElement.GetElementDependenciesIDs().Select(id =>
                    modifiedElement.Parent.AllNonEmptyElements().First(el => el.GetID() == id)).ToList();

                List<BaseElement> depsToAdd;
                BaseElement originalElement;
                // The out value is treated as the original counterpart of this modified element;
                // without one, every dependency counts as new.
                if (GradleTemplateConverterUtils.TryGetKey(elementsMap, modifiedElement, out originalElement))
                {
                    var originalDependencies =
                        originalElement.GetElementDependenciesIDs().Select(id =>
                            originalElement.Parent.AllNonEmptyElements().First(el => el.GetID() == id)).ToList();

                    // Example: modified M depends on A2 and B2, its original O depends on A1, the
                    // map holds A1 to A2, and no key maps to B2. A1's counterpart A2 is still a
                    // dependency, so nothing is removed; A2's key A1 is among O's dependencies, so
                    // only B2 is added.
                    removedDependencies = originalDependencies.Where(dep =>
                    {
                        // An original dependency with no counterpart in the map is not listed as
                        // removed.
                        if (elementsMap.TryGetValue(dep, out var depElement) && depElement != null)
                            return !modifiedElementDependencies.Contains(depElement);
                        return false;
                    }).ToList();
                    depsToAdd = modifiedElementDependencies.Where(dep =>
                    {
                        if (GradleTemplateConverterUtils.TryGetKey(elementsMap, dep, out var depElement))
                            return !originalDependencies.Contains(depElement);
                        return true;
                    }).ToList();
                }
                else // No original element found for key == modifiedElement, set all dependencies of modified element to new element
                {
                    depsToAdd = modifiedElementDependencies;
                }


                // When nothing changed for this element, no path lookup or line is produced.
                if (depsToAdd.Count == 0 && removedDependencies.Count == 0)
                    continue;

                // When there are both additions and removals, and the first removed dependency's
                // ID equals the ID of any element in the modified block, this element is left
                // without dependency lines.
                if (depsToAdd.Count > 0 && removedDependencies.Count > 0 &&
                    modifiedElements.Any(el => el.GetID() == removedDependencies.First().GetID()))
                    continue;

                // A modified element that is itself a placeholder marker gets only a warning and
                // no dependency lines.
                if (TemplatedSnippets.TryGetTemplatedRawElement(modifiedElement.GetRaw().Trim(), out _) ||
                    TemplatedSnippets.TryGetTemplatedBlock(modifiedElement.GetRaw().Trim(), out _))
                {
                    elementConversionData.AppendLog(
                        $"Trying to set element dependency involving templated value: {modifiedElement.GetRaw().Trim()}. " +
                        $"Dependencies will not be set because it is unknown if these elements will exist during build. " +
                        $"Elements in the gradle file might not be in the same order as it was in a template.");
                    continue;
                }

                // Default elements are addressed by their property path. Custom ones need a
                // variable, whose declaration is written into the data at once and so comes before
                // the buffered dependency lines appended below.
                string elementPath;
                if (modifiedElement.Parent.DefaultElements.Contains(modifiedElement))
                    elementPath = $"{parentPath}.{GradleUtils.GetElementProperty(modifiedElement).Name}";
                else if (TryGetCustomElementGetter(elementConversionData, out var customElementPath, parentPath, modifiedElement,
                    modifiedElement.Parent))
                    elementPath = customElementPath;
                else
                {
                    elementConversionData.Converted = false;
                    return elementConversionData;
                }

                // All existing dependencies of the element are cleared whenever any dependency was
                // removed; afterwards every dependency of the modified element is added again.
                if (removedDependencies.Count != 0)
                {
                    removedDependenciesSB.AppendLine($"{elementPath}?.RemoveAllElementDependencies();");
                    depsToAdd = modifiedElementDependencies;
                }

                foreach (var dependency in depsToAdd)
                {
                    AddDependency(elementConversionData, parentPath, modifiedElement, dependency, elementPath,
                        addedDependenciesSB);
                }
            }

            // The buffers are flushed only here, so every removal line comes before every addition
            // line across all elements of this block.
            elementConversionData.AppendBlock(removedDependenciesSB.ToString());
            elementConversionData.AppendBlock(addedDependenciesSB.ToString());
            elementConversionData.Converted = true;
            return elementConversionData;
        }

        /// <summary>
        /// Writes one guarded AddElementDependency pair into addedDependenciesSB. It logs and skips
        /// when the dependency is a placeholder raw element or the dependent element itself is a
        /// placeholder block. The dependency is addressed by its property path when it is a default
        /// element and by a getter variable when it is custom.
        /// </summary>
        private static void AddDependency(ElementConversionData elementConversionData, string parentPath, BaseElement element,
            BaseElement dependency, string elementPath, StringBuilder addedDependenciesSB)
        {
            // Handle dependencies set to templated values
            string blockName;
            if (TemplatedSnippets.TryGetTemplatedRawElement(dependency.GetRaw().Trim(), out blockName) ||
                TemplatedSnippets.TryGetTemplatedBlock(element.GetRaw().Trim(), out blockName))
            {
                elementConversionData.AppendLog($"Trying to add element dependency that is a templated value: {dependency.GetRaw().Trim()}. " +
                                                $"Dependency will not be added because it is unknown if these elements will exist during build. " +
                                                $"Elements in the gradle file might not be in the same order as it was in a template.");
                return;
            }

            string dependencyProperty;
            if (dependency.Parent.DefaultElements.Contains(dependency))
                dependencyProperty = $"{parentPath}.{GradleUtils.GetElementProperty(dependency).Name}";
            else
            {
                string customDependencyGetter;
                if (TryGetCustomElementGetter(elementConversionData, out customDependencyGetter, parentPath, dependency,
                    dependency.Parent))
                    dependencyProperty = customDependencyGetter;
                else
                {
                    elementConversionData.Converted = false;
                    return;
                }
            }

            // The generated guard runs the call only when both elements exist with raw text when
            // the script runs, and the null-conditional calls keep a missing element from
            // throwing. The output looks like "if (d?.GetRaw() != null && e?.GetRaw() != null)"
            // followed by "    e?.AddElementDependency(d);".
            addedDependenciesSB.AppendLine($"if ({dependencyProperty}?.GetRaw() != null && {elementPath}?.GetRaw() != null)");
            addedDependenciesSB.AppendLine($"    {elementPath}?.AddElementDependency({dependencyProperty});");
        }

        /// <summary>
        /// Adds every child of a newly created block under parentNamesPath, custom children first
        /// and then non-empty default children. Results are merged into parentConversionData, and
        /// the first failure marks it unconverted and stops the adding. A block defined by raw text
        /// has no separate children to add.
        /// </summary>
        private static void ConvertAddedChildElements(ElementConversionData parentConversionData, string parentNamesPath,
            BaseBlock parentElement)
        {
            if (parentElement.RawValue != null)
                return;

            // This filter is lazy, so it is evaluated only when the second loop runs.
            var convertibleElements = parentElement.DefaultElements.Where(el => !el.IsEmpty());
            var customElements = parentElement.Elements;
            foreach (var customElement in customElements)
            {
                var convertedData = HandleAddedCustomElement(parentConversionData, parentNamesPath, customElement);
                if (!convertedData.Converted)
                {
                    parentConversionData.Converted = false;
                    return;
                }
                parentConversionData.AddConversionData(convertedData);
            }

            if (!parentConversionData.Converted)
                return;

            foreach (var child in convertibleElements)
            {
                var convertedData = HandleAddedDefaultElement(parentConversionData, parentNamesPath ,child);
                if (!convertedData.Converted)
                {
                    parentConversionData.Converted = false;
                    return;
                }
                parentConversionData.AddConversionData(convertedData);
            }
        }

        /// <summary>
        /// Detects a placeholder marker in value and returns both the script variable that holds
        /// its value and the marker text for the caller to substitute. The checks run in this
        /// order: the whole value equals a block marker, the whole value equals a raw-element
        /// marker, a property marker occurs anywhere, a raw-element marker occurs anywhere.
        /// Declarations go to the head section and are cached per marker, so a captured marker is
        /// reused and not declared again. value must not be null, because it is trimmed first.
        /// </summary>
        private static bool TryGetTemplatedValue(ElementConversionData elementConversionData, string value, out string elementVar,
            out string templateName)
        {
            elementVar = null;
            templateName = null;
            var templatedValue = value.Trim();
            string templatedExpression;
            if(TemplatedSnippets.TryGetTemplatedBlock(templatedValue, out templatedExpression))
            {
                templateName = templatedValue;

                if (elementConversionData.TryGetTemplateVariable(templatedValue, out elementVar))
                    return true;

                elementVar = GetUniqueVarName("templatedValue");
                elementConversionData.AppendHeadLine($"var {elementVar} = {templatedExpression}?.ToString();");
                elementConversionData.AddTemplateVariable(templateName, elementVar);
                return true;
            }

            string elementGetter;
            if(TemplatedSnippets.TryGetTemplatedRawElement(templatedValue, out elementGetter))
            {
                templateName = templatedValue;

                if (elementConversionData.TryGetTemplateVariable(templatedValue, out elementVar))
                    return true;

                elementVar = GetUniqueVarName("templatedValue");
                GetTemplatedElementValue(elementConversionData, templatedValue, elementVar, elementGetter);
                return true;
            }

            // Only the first contained marker in list order is reported, so when a value holds two
            // markers the caller substitutes just that one.
            foreach(var template in TemplatedSnippets.TemplatedProperties)
            {
                if (!value.Contains(template))
                    continue;

                templateName = template;

                if (elementConversionData.TryGetTemplateVariable(template, out elementVar))
                    return true;

                string propertyName;
                // The Boolean result is not checked, because the marker was taken from
                // TemplatedProperties and the lookup is assumed to succeed.
                TemplatedSnippets.TryGetTemplatedProperty(template, out propertyName);
                elementVar = GetUniqueVarName("templatedValue");
                AddTemplateVariable(elementConversionData, elementVar, $"var {elementVar} = {propertyName};", template);
                return true;
            }

            foreach (var template in TemplatedSnippets.TemplatedRawElements)
            {
                if (!value.Contains(template))
                    continue;

                templateName = template;

                if (elementConversionData.TryGetTemplateVariable(template, out elementVar))
                    return true;

                string rawValueGetter;
                TemplatedSnippets.TryGetTemplatedRawElement(template, out rawValueGetter);
                elementVar = GetUniqueVarName("templatedValue");
                GetTemplatedElementValue(elementConversionData, template, elementVar, rawValueGetter);
                return true;
            }

            // No marker was found, so callers use the raw text literal unchanged.
            templateName = null;
            return false;
        }

        /// <summary>
        /// Pairs the head declaration with its cache entry, so later lookups of the same marker
        /// reuse varName.
        /// </summary>
        private static void AddTemplateVariable(ElementConversionData elementConversionData, string varName, string varSetter, string templatedName)
        {
            elementConversionData.AppendHeadLine(varSetter);
            elementConversionData.AddTemplateVariable(templatedName, varName);
        }

        /// <summary>
        /// Writes head declarations that turn a raw-element marker's elements into one string
        /// variable, and caches that variable under the marker. Collection markers join each
        /// element's raw text with newlines through an intermediate variable. The build-script
        /// marker uses GetRaw and the asset-pack and signing markers use ToString, both
        /// null-conditional, so a missing element gives null. Any other marker throws.
        /// </summary>
        private static void GetTemplatedElementValue(ElementConversionData elementConversionData, string value, string elementVar, string templatedElementGetter)
        {
            switch (value)
            {
                case "**DEPS**":
                case "**INCLUDES**":
                case "**ADDITIONAL_PROPERTIES**":
                case "**APPLY_PLUGINS**":
                    var templatedVarName = GetUniqueVarName("templatedVar");
                    elementConversionData.AppendHeadLine($"var {templatedVarName} = {templatedElementGetter};");
                    // The doubled backslash makes the generated script contain the char literal
                    // '\n'.
                    elementConversionData.AppendHeadLine($"var {elementVar} = string.Join('\\n', {templatedVarName}.Select(d => d.GetRaw()));");
                    elementConversionData.AddTemplateVariable(value, elementVar);
                    break;
                case "**BUILD_SCRIPT_DEPS**":
                    elementConversionData.AppendHeadLine($"var {elementVar} = {templatedElementGetter}?.GetRaw();");
                    elementConversionData.AddTemplateVariable(value, elementVar);
                    break;
                case "**PLAY_ASSET_PACKS**":
                case "**SIGNCONFIG**":
                    elementConversionData.AppendHeadLine($"var {elementVar} = {templatedElementGetter}?.ToString();");
                    elementConversionData.AddTemplateVariable(value, elementVar);
                    break;
                default:
                    throw new ArgumentException($"Unknown templated element value: {value}");
            }
        }

        /// <summary>
        /// Appends "G" and the current counter, then increments it: with the counter at 3,
        /// "element" gives "elementG3" and the next call gets 4. All prefixes share this one
        /// counter, and names are unique only among calls since the last reset.
        /// </summary>
        private static string GetUniqueVarName(string varName)
        {
            return $"{varName}G{s_VarNameCounter++}";
        }

        /// <summary>
        /// Restarts numbering at G0, so the same inputs produce the same names on every run. Names
        /// generated after a reset can repeat names generated before it, so a reset in the middle
        /// of one conversion would produce duplicate declarations.
        /// </summary>
        internal static void ResetVarCounter()
        {
            s_VarNameCounter = 0;
        }
    }
}
