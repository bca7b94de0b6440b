/*
 * Models an include list as plain include lines, one for each name. AddPluginByName writes include
 * 'name' and passes it to AddIfDoesntExist. GetCustomElementAdder works in reverse: it turns an
 * include line whose path is wrapped in single or double quotes back into an AddPluginByName call.
 */
using System;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Represent the include block in Gradle.
    /// </summary>
    public sealed class IncludeList : BaseBlock
    {
        /// <summary>
        /// Basic constructor of the IncludeList block.
        /// </summary>
        public IncludeList()
        {
        }

        /// <summary>
        /// Copy constructor for the IncludeList block.
        /// </summary>
        /// <param name="includeList"></param>
        public IncludeList(IncludeList includeList) : base(includeList)
        {
        }

        /// <inheritdoc cref="BaseElement.Clone()"/>
        internal override BaseElement Clone()
        {
            var clonedIncludeList = new IncludeList(this);
            clonedIncludeList.SetCopiedDependencies();
            return clonedIncludeList;
        }

        /// <summary>
        /// Create an include elemnt to the IncludeList with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Element AddPluginByName(string name)
        {
            var includeElement = new Element($"include '{name}'");
            return AddIfDoesntExist(includeElement);
        }

        /// <summary>
        /// Overrides the BaseElement GetCustomElementAdder method to provide a custom element creator string if a match is successful.
        /// See <see cref="BaseElement.GetCustomElementAdder(BaseElement)"/>.
        /// </summary>
        /// <param name="addedElement">Element to compare</param>
        /// <returns>Element creator string</returns>
        /// <example>AddPluginByName("pluginName");</example>
        internal override string GetCustomElementAdder(BaseElement addedElement)
        {
            const string expectedStart = "include ";
            // The raw text is trimmed first, so leading or trailing whitespace does not stop the
            // prefix match.
            var addedElementStr = addedElement.GetRaw().Trim();
            if (addedElementStr.StartsWith(expectedStart))
            {
                var firstIndex = expectedStart.Length;
                // This takes everything after include and its space. For include ':app' the path
                // is ':app' with its quotes.
                var pluginPath = addedElementStr.Substring(firstIndex, addedElementStr.Length - firstIndex);

                // Only a path that starts and ends with the same quote is accepted. Trim removes
                // every such quote at both ends, so ':app' becomes :app and the result is
                // AddPluginByName(":app").
                if (pluginPath.StartsWith('\'') && pluginPath.EndsWith('\''))
                {
                    pluginPath = pluginPath.Trim('\'');
                    return $"AddPluginByName(\"{pluginPath}\")";
                }

                if (pluginPath.StartsWith('\"') && pluginPath.EndsWith('\"'))
                {
                    pluginPath = pluginPath.Trim('\"');
                    return $"AddPluginByName(\"{pluginPath}\")";
                }
            }

            // A line without the include prefix gives null. So does one whose path does not start
            // and end with the same kind of quote.
            return null;
        }
    }
}
