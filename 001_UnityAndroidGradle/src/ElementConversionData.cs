/*
 * Accumulates the generated code for one element during conversion: body lines in Content, head
 * lines in HeadContent, plus a log, comparison results and element-to-variable names. Instances
 * form a chain through the parent given to the constructor. Variable and comparison lookups search
 * this instance first, then each ancestor. A child's results are merged back into its parent with
 * AddConversionData. Blank lines in Content come only from SetEmptyLine, which collapses runs so
 * that no two blank lines appear in a row.
 */
using System.Collections.Generic;
using System.Text;

namespace Unity.Android.Gradle
{
    internal class ElementConversionData
    {
        public StringBuilder Content { get; } = new StringBuilder();
        public StringBuilder HeadContent { get; } = new StringBuilder();
        public bool Converted { get; set; }

        private List<string> m_Log { get; } = new List<string>();
        private ElementConversionData m_Parent;
        /// <summary>
        /// Starts true so that SetEmptyLine before any text adds nothing; AppendHeadLine also
        /// clears it, so head and body text share this one flag.
        /// </summary>
        private bool m_LastLineEmpty = true;

        private List<ElementComparisonResult> m_ElementComparisonResults = new List<ElementComparisonResult>();
        private Dictionary<BaseElement, string> m_ElementVariableMap = new Dictionary<BaseElement, string>();
        private Dictionary<string, string> m_TemplatedElementVariableMap = new Dictionary<string, string>();

        public ElementConversionData(ElementConversionData parent)
        {
            m_Parent = parent;
        }

        public void AddConversionData(ElementConversionData data)
        {
            // Head text is merged line by line, which drops its blank lines. Body text is merged
            // only when present, and this instance then takes over the child's last-line state so
            // blank-line collapsing carries on across the merge.
            AppendHeadBlock(data.HeadContent.ToString());
            if (data.Content.Length > 0)
            {
                AppendBlock(data.Content.ToString());
                m_LastLineEmpty = data.m_LastLineEmpty;
            }

            m_ElementComparisonResults.AddRange(data.m_ElementComparisonResults);

            // Child entries overwrite entries here that have the same key.
            foreach (var item in data.m_ElementVariableMap)
            {
                m_ElementVariableMap[item.Key] = item.Value;
            }

            foreach (var item in data.m_TemplatedElementVariableMap)
            {
                m_TemplatedElementVariableMap[item.Key] = item.Value;
            }

            m_Log.AddRange(data.m_Log);
        }

        public bool TryGetVariable(BaseElement element, out string value)
        {
            if (m_ElementVariableMap.TryGetValue(element, out value))
                return true;

            // Falls back up the parent chain; when no level has the element, value ends as null
            // and false is returned.
            return m_Parent != null && m_Parent.TryGetVariable(element, out value);
        }

        public bool TryGetTemplateVariable(string templateName, out string value)
        {
            if (m_TemplatedElementVariableMap.TryGetValue(templateName, out value))
                return true;

            return m_Parent != null && m_Parent.TryGetTemplateVariable(templateName, out value);
        }

        /// <summary>
        /// Lazily yields this instance's results first, then every ancestor's, nearest ancestor
        /// first.
        /// </summary>
        public IEnumerable<ElementComparisonResult> GetComparisonResults()
        {
            foreach (var comparisonResult in m_ElementComparisonResults)
            {
                yield return comparisonResult;
            }

            if (m_Parent == null)
                yield break;

            foreach (var comparisonResult in m_Parent.GetComparisonResults())
            {
                yield return comparisonResult;
            }
        }

        public void AddComparisonResult(ElementComparisonResult comparisonResult)
        {
            m_ElementComparisonResults.Add(comparisonResult);
        }

        public void AddVariable(BaseElement element, string value)
        {
            m_ElementVariableMap[element] = value;
        }

        public void AddTemplateVariable(string templateName, string value)
        {
            m_TemplatedElementVariableMap[templateName] = value;
        }

        public void AppendHeadLine(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            HeadContent.AppendLine(text);
            m_LastLineEmpty = false;
        }

        public void AppendLine(string text)
        {
            // Null or empty text is skipped, so AppendLine never produces a blank line.
            if (string.IsNullOrEmpty(text))
                return;

            Content.AppendLine(text);
            m_LastLineEmpty = false;
        }

        public void AppendHeadBlock(string block)
        {
            if (string.IsNullOrEmpty(block))
                return;

            var split = block.Split(m_LineEndings, System.StringSplitOptions.None);
            foreach (var text in split)
            {
                AppendHeadLine(text);
            }
        }

        public void AppendBlock(string block)
        {
            if (string.IsNullOrEmpty(block))
                return;

            var split = block.Split(m_LineEndings, System.StringSplitOptions.None);
            // An empty piece becomes a blank line only when a later piece follows, so a trailing
            // line break adds none. Example: a, two empty pieces, then b gives a, one blank line,
            // b, because SetEmptyLine ignores the second request.
            bool lastLineEmpty = false;
            foreach (var text in split)
            {
                if (lastLineEmpty)
                {
                    SetEmptyLine();
                    lastLineEmpty = false;
                }

                if (string.IsNullOrEmpty(text))
                    lastLineEmpty = true;

                AppendLine(text);
            }
        }

        public void SetEmptyLine()
        {
            if (!m_LastLineEmpty)
                Content.AppendLine();
            m_LastLineEmpty = true;
        }

        public void AppendLog(string log)
        {
            m_Log.Add(log);
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller affect this instance.
        /// </summary>
        public List<string> GetLog()
        {
            return m_Log;
        }

        /// <summary>
        /// \r\n comes first so that String.Split treats a Windows line break as one separator
        /// rather than two.
        /// </summary>
        private static string[] m_LineEndings = new[] {"\r\n", "\r", "\n"};
    }
}
