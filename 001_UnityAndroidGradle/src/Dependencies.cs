/*
 * Models a dependencies block as a list of free-form text lines. Each Add method formats one
 * declaration, such as an implementation or classpath line, into an Element and passes it to
 * AddIfDoesntExist, whose result it returns. AddDependencyPlugin instead builds a GradlePlugin and
 * adds it with AddElement, with no duplicate check in this class. GetCustomElementAdder works in
 * the opposite direction: from an element's raw text it recognizes classpath and implementation
 * lines and returns the text of an Add call that would recreate them, or null.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Insert into <see cref="Dependencies"/> when model operation is needed to add dependency plugins
    /// Type: <see cref="GradlePlugin"/>
    /// </summary>
    public sealed class Dependencies : BaseBlock
    {
        /// <summary>
        /// Constructor for Gradle dependencies block
        /// </summary>
        public Dependencies() : base("dependencies")
        {
        }

        /// <summary>
        /// Copy constructor for class Dependencies
        /// </summary>
        /// <param name="dependencies"></param>
        private Dependencies(Dependencies dependencies) : base(dependencies)
        {
        }

        /// <inheritdoc cref="BaseElement.Clone()"/>
        internal override BaseElement Clone()
        {
            var clonedDependencies = new Dependencies(this);
            clonedDependencies.SetCopiedDependencies();
            return clonedDependencies;
        }

        /// <summary>
        /// Adds a dependency plugin to this instance
        /// </summary>
        /// <param name="name">The path of the plugin</param>
        /// <param name="version">Version of the plugin</param>
        /// <param name="apply">Whether to apply the plugin to project or not</param>
        /// <returns><see cref="GradlePlugin"/> that was added to this instance</returns>
        public GradlePlugin AddDependencyPlugin(string name, string version, bool apply = true)
        {
            var dependencyPlugin = new GradlePlugin(name, version, apply);
            // Unlike the other Add methods, this uses AddElement rather than AddIfDoesntExist, and
            // it returns the new plugin itself.
            AddElement(dependencyPlugin);

            return dependencyPlugin;
        }

        /// <summary>
        /// Add a dependency implementation by name to this instance.
        /// </summary>
        /// <param name="name">The name of the dependency</param>
        /// <returns>The element that was added</returns>
        public Element AddDependencyImplementationByName(string name)
        {
            // The name is placed between single quotes as given, and quotes inside it are written
            // through unchanged. For name a:b:1.0 the raw text is implementation 'a:b:1.0'.
            var implementationDependency = new Element($"implementation '{name}'");
            return AddIfDoesntExist(implementationDependency);
        }

        /// <summary>
        /// Add a dependency implementation from a string to this instance.
        /// </summary>
        /// <param name="value">Raw value of the dependency, starting with type</param>
        /// <example>implementation 'androidx.appcompat:appcompat:1.2.0'</example>
        /// <returns>The element that was added</returns>
        public Element AddDependencyImplementationRaw(string value)
        {
            // No quoting is added, so the value must carry its own quotes or call syntax. For
            // value 'a:b:1.0' the line is implementation 'a:b:1.0'. This is also the call form
            // GetCustomElementAdder produces for every implementation line.
            var implementationDependency = new Element($"implementation {value}");
            return AddIfDoesntExist(implementationDependency);
        }

        /// <summary>
        /// Add a dependency implementation by project path to this instance.
        /// </summary>
        /// <param name="name">The name of the dependency project</param>
        /// <returns>The element that was added</returns>
        public Element AddDependencyImplementationProject(string name)
        {
            // A colon is put in front of the project name, so name unityLibrary yields
            // implementation project(':unityLibrary').
            var implementationDependency = new Element($"implementation project(':{name}')");
            return AddIfDoesntExist(implementationDependency);
        }

        /// <summary>
        /// Add a dependency implementation by file tree to this instance.
        /// </summary>
        /// <param name="dir">Dir name</param>
        /// <param name="includeFilter">Array of included filters</param>
        /// <returns>The element that was added</returns>
        public Element AddDependencyImplementationFileTree(string dir, string[] includeFilter)
        {
            // Each filter is single-quoted, and the filters are joined with a comma and a space.
            // For dir libs and filters *.jar and *.aar the line is implementation fileTree(dir:
            // 'libs', include: ['*.jar', '*.aar']). An empty array gives include: [], and a null
            // array throws from Select.
            var includeString = string.Join(", ", includeFilter.Select(f => $"'{f}'"));
            var implementationDependency = new Element($"implementation fileTree(dir: '{dir}', include: [{includeString}])");
            return AddIfDoesntExist(implementationDependency);
        }

        /// <summary>
        /// Add a dependency implementation by files to this instance.
        /// </summary>
        /// <param name="files">All files to be included separated by commas</param>
        /// <returns>The element that was added</returns>
        public Element AddDependencyImplementationFiles(string[] files)
        {
            // Files are quoted and joined the same way as filters, so a.jar and b.jar give
            // implementation files('a.jar', 'b.jar'). An empty array gives implementation files().
            var dependencyFilesString = string.Join(", ", files.Select(f => $"'{f}'"));
            var implementationDependency = new Element($"implementation files({dependencyFilesString})");
            return AddIfDoesntExist(implementationDependency);
        }

        /// <summary>
        /// Add a dependency implementation by group namespace and version to this instance.
        /// </summary>
        /// <param name="nameSpace">Group namespace</param>
        /// <param name="name">Group name</param>
        /// <param name="version">Group version</param>
        /// <returns>The element that was added</returns>
        public Element AddDependencyImplementationGroup(string nameSpace, string name, string version)
        {
            // The three parts become map-style arguments, each wrapped in single quotes. For
            // example, group: 'a', name: 'b', version: '1.0'.
            var implementationDependency = new Element($"implementation group: '{nameSpace}', name: '{name}', version: '{version}'");
            return AddIfDoesntExist(implementationDependency);
        }

        /// <summary>
        /// Add a classpath dependency by name to this instance.
        /// </summary>
        /// <param name="name">Dependency name</param>
        /// <returns>The element that was added</returns>
        public Element AddDependencyClasspathByName(string name)
        {
            // Only lines in this classpath form are turned back into AddDependencyClasspathByName
            // by GetCustomElementAdder.
            var classpathDependency = new Element($"classpath '{name}'");
            return AddIfDoesntExist(classpathDependency);
        }

        /// <summary>
        /// Overrides the BaseElement GetCustomElementAdder method to provide a custom element creator string if a match is successful.
        /// See <see cref="BaseElement.GetCustomElementAdder(BaseElement)"/>.
        /// </summary>
        /// <param name="addedElement">Element to compare</param>
        /// <returns>Element creator string</returns>
        /// <example>AddDependencyClasspathByName("classpath");</example>
        internal override string GetCustomElementAdder(BaseElement addedElement)
        {
            // The classpath pattern uses a lookbehind and a lookahead, so the match holds only the
            // text between classpath ' and a closing quote. Because .* is greedy, that closing
            // quote is the last single quote on the line. The implementation pattern captures
            // everything after implementation and a space.
            var addedElementStr = addedElement.GetRaw();
            var classPathDependencyRegex = new Regex(@"(?<=classpath ')(.*)(?=')");
            var implementationDependencyRegex = new Regex(@"(?<=implementation )(.*)");

            // The classpath pattern is tried first, so a line that matches both patterns is
            // reported as a classpath call. For classpath 'a:b:1.0' the result is
            // AddDependencyClasspathByName("a:b:1.0").
            var classpathDependencyMatch = classPathDependencyRegex.Match(addedElementStr);
            if(classpathDependencyMatch.Success)
                return $"AddDependencyClasspathByName(\"{classpathDependencyMatch.Value}\")";

            // Every implementation form this class writes, including project, fileTree and files
            // lines, maps back to AddDependencyImplementationRaw with the rest of the line. For
            // implementation 'a:b:1.0' the output is AddDependencyImplementationRaw("'a:b:1.0'").
            // AddDependencyImplementationRaw would then rebuild the same line.
            var implementationDependencyMatch = implementationDependencyRegex.Match(addedElementStr);
            if(implementationDependencyMatch.Success)
                return $"AddDependencyImplementationRaw(\"{implementationDependencyMatch.Value.Replace("\"", "\\\"")}\")";

            // Any other line gives null. This includes a plugin line from AddDependencyPlugin,
            // unless its text happens to contain one of the two patterns.
            return null;
        }
    }
}
