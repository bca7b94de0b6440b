/*
 * Collects the body lines of a generated editor callback and writes them out as one C# source
 * file: the using directives first, then a public class of the given name deriving from
 * AndroidProjectFilesModifier, whose OnModifyAndroidProjectFiles override holds the collected
 * lines. AddContent may be called any number of times before GetFile; each call appends lines and
 * may add directives.
 */
using System.Collections.Generic;
using System.Text;

namespace Unity.Android.Gradle
{
    internal class AndroidCallbackFile
    {
        /// <summary>
        /// A set, so adding the same directive twice has no effect.
        /// </summary>
        private readonly HashSet<string> m_References;
        private readonly StringBuilder m_CallbackContent;
        private readonly string m_ClassName;

        public AndroidCallbackFile(string className)
        {
            m_References = new HashSet<string>
            {
                "using System.Linq;",
                "using UnityEditor;",
                "using UnityEditor.Android;",
                "using Unity.Android.Gradle;",
                "using Unity.Android.Gradle.Manifest;"
            };


            m_CallbackContent = new StringBuilder();
            m_ClassName = className;
        }

        public void AddContent(string content)
        {
            // Trim drops leading and trailing blank lines; each remaining line gets eight spaces,
            // one four-space level for the class and one for the method.
            var lines = content.Trim().Split('\n');

            foreach (var line in lines)
            {
                AddReferences(line);
                m_CallbackContent.AppendLine($"        {line}");
            }
        }

        private void AddReferences(string line)
        {
            // Only a line that mentions Dictionary adds the System.Collections.Generic directive.
            if(line.Contains("Dictionary"))
                m_References.Add("using System.Collections.Generic;");
        }

        public string GetFile()
        {
            StringBuilder fileContent = new StringBuilder();

            foreach (string item in m_References)
                fileContent.AppendLine(item);

            AppendClassWithCallback(fileContent);
            return fileContent.ToString();
        }

        private void AppendClassWithCallback(StringBuilder fileContent)
        {
            fileContent.Append("public class ").Append(m_ClassName).AppendLine(" : AndroidProjectFilesModifier");
            fileContent.AppendLine("{");
            fileContent.AppendLine("    public override void OnModifyAndroidProjectFiles(AndroidProjectFiles projectFiles)");
            fileContent.AppendLine("    {");
            fileContent.Append(m_CallbackContent);
            fileContent.AppendLine();
            fileContent.AppendLine("    }");
            fileContent.AppendLine("}");
        }
    }
}
