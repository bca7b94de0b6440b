/*
 * Models a lintOptions block as a fixed set of named properties. These are boolean switches,
 * string-array lists, and single string values for the config, report output and baseline paths.
 * The public constructor creates each property with AssignType.None and registers it through
 * InitDefaultElement, keeping the returned instance as the public property. The private copy
 * constructor assigns the same properties, in the same order, from a source through
 * CloneDefaultElement. Clone wraps that constructor and then calls SetCopiedDependencies. A
 * property added to one constructor must also be added to the other, or it stays null on clones.
 */
using NiceIO;
using System;
using System.Linq;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Lint options for Gradle  in android block.
    /// </summary>
    public sealed class LintOptions : BaseBlock
    {
        /// <summary>
        /// Represents quiet element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean Quiet { get; }

        /// <summary>
        /// Represents abortOnError element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean AbortOnError { get; }

        /// <summary>
        /// Represents checkReleaseBuilds element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean CheckReleaseBuilds { get; }

        /// <summary>
        /// Represents ignoreWarnings element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean IgnoreWarnings { get; }

        /// <summary>
        /// Represents checkAllWarnings element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean CheckAllWarnings { get; }

        /// <summary>
        /// Represents warningsAsErrors element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean WarningsAsErrors { get; }

        /// <summary>
        /// Represents disable element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public PropertyStringArray Disable { get; }

        /// <summary>
        /// Represents enable element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public PropertyStringArray Enable { get; }

        /// <summary>
        /// Represents check element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public PropertyStringArray Check { get; }

        /// <summary>
        /// Represents noLines element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean NoLines { get; }

        /// <summary>
        /// Represents showAll element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean ShowAll { get; }

        /// <summary>
        /// Represents explainIssues element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean ExplainIssues { get; }

        /// <summary>
        /// Represents lintConfig element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public Property<string> LintConfig { get; }
        
        /// <summary>
        /// Represents textReport element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean TextReport { get; }

        /// <summary>
        /// Represents textOutput element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public Property<string> TextOutput { get; }

        /// <summary>
        /// Represents xmlReport element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean XmlReport { get; }

        /// <summary>
        /// Represents xmlOutput element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public Property<string> XmlOutput { get; }

        /// <summary>
        /// Represents htmlReport element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean HtmlReport { get; }

        /// <summary>
        /// Represents htmlOutput element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public Property<string> HtmlOutput { get; }

        /// <summary>
        /// Represents fatal element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public PropertyStringArray Fatal { get; }

        /// <summary>
        /// Represents error element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public PropertyStringArray Error { get; }

        /// <summary>
        /// Represents warning element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public PropertyStringArray Warning { get; }

        /// <summary>
        /// Represents ignore element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public PropertyStringArray Ignore { get; }

        /// <summary>
        /// Represents informational element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public PropertyStringArray Informational { get; }

        /// <summary>
        /// Represents baseline element in lintOptions block. Type: <see cref="System.String"/>
        /// </summary>
        public Property<string> Baseline { get; }

        /// <summary>
        /// Represents checkTestSources element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean CheckTestSources { get; }

        /// <summary>
        /// Represents ignoreTestSources element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean IgnoreTestSources { get; }

        /// <summary>
        /// Represents checkGeneratedSources element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean CheckGeneratedSources { get; }

        /// <summary>
        /// Represents checkDependencies element in lintOptions block. Type: <see cref="System.Boolean"/>
        /// </summary>
        public PropertyBoolean CheckDependencies { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LintOptions"/> class.
        /// </summary>
        public LintOptions() : base("lintOptions")
        {
            // The first six properties are boolean switches. Each string passed in is the element
            // name that the property stands for inside the lintOptions block, so it must match
            // that name exactly.
            Quiet = InitDefaultElement(new PropertyBoolean("quiet", AssignType.None));
            AbortOnError = InitDefaultElement(new PropertyBoolean("abortOnError", AssignType.None));
            CheckReleaseBuilds = InitDefaultElement(new PropertyBoolean("checkReleaseBuilds", AssignType.None));
            IgnoreWarnings = InitDefaultElement(new PropertyBoolean("ignoreWarnings", AssignType.None));
            CheckAllWarnings = InitDefaultElement(new PropertyBoolean("checkAllWarnings", AssignType.None));
            WarningsAsErrors = InitDefaultElement(new PropertyBoolean("warningsAsErrors", AssignType.None));
            // disable, enable and check each hold a list of strings, so they use the string-array
            // property type rather than a single string.
            Disable = InitDefaultElement(new PropertyStringArray("disable", AssignType.None));
            Enable = InitDefaultElement(new PropertyStringArray("enable", AssignType.None));
            Check = InitDefaultElement(new PropertyStringArray("check", AssignType.None));
            // noLines, showAll and explainIssues are further boolean switches. The constructor
            // follows the declaration order of the properties, which fixes the order of the
            // InitDefaultElement calls.
            NoLines = InitDefaultElement(new PropertyBoolean("noLines", AssignType.None));
            ShowAll = InitDefaultElement(new PropertyBoolean("showAll", AssignType.None));
            ExplainIssues = InitDefaultElement(new PropertyBoolean("explainIssues", AssignType.None));
            // lintConfig, textOutput, xmlOutput, htmlOutput and baseline are the only properties
            // in this block built on the generic Property<string> instead of a dedicated property
            // class.
            LintConfig = InitDefaultElement(new Property<string>("lintConfig", AssignType.None));
            // Each report format is a pair: a boolean that turns the report on and a string for
            // its output. The pairs are created next to each other, in the order text, xml, html.
            TextReport = InitDefaultElement(new PropertyBoolean("textReport", AssignType.None));
            TextOutput = InitDefaultElement(new Property<string>("textOutput", AssignType.None));
            XmlReport = InitDefaultElement(new PropertyBoolean("xmlReport", AssignType.None));
            XmlOutput = InitDefaultElement(new Property<string>("xmlOutput", AssignType.None));
            HtmlReport = InitDefaultElement(new PropertyBoolean("htmlReport", AssignType.None));
            HtmlOutput = InitDefaultElement(new Property<string>("htmlOutput", AssignType.None));
            // fatal, error, warning, ignore and informational are five string-array properties,
            // one list for each level.
            Fatal = InitDefaultElement(new PropertyStringArray("fatal", AssignType.None));
            Error = InitDefaultElement(new PropertyStringArray("error", AssignType.None));
            Warning = InitDefaultElement(new PropertyStringArray("warning", AssignType.None));
            Ignore = InitDefaultElement(new PropertyStringArray("ignore", AssignType.None));
            Informational = InitDefaultElement(new PropertyStringArray("informational", AssignType.None));
            // baseline is the last single string value. It is registered between the level lists
            // and the source switches.
            Baseline = InitDefaultElement(new Property<string>("baseline", AssignType.None));
            // checkTestSources and ignoreTestSources are separate properties, and nothing in this
            // class ties the value of one to the other.
            CheckTestSources = InitDefaultElement(new PropertyBoolean("checkTestSources", AssignType.None));
            IgnoreTestSources = InitDefaultElement(new PropertyBoolean("ignoreTestSources", AssignType.None));
            CheckGeneratedSources = InitDefaultElement(new PropertyBoolean("checkGeneratedSources", AssignType.None));
            CheckDependencies = InitDefaultElement(new PropertyBoolean("checkDependencies", AssignType.None));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LintOptions"/> class from another instance.
        /// </summary>
        /// <param name="lintOptions"></param>
        private LintOptions(LintOptions lintOptions) : base(lintOptions)
        {
            // Each assignment reads the matching property of the source and keeps what
            // CloneDefaultElement returns. All 29 properties appear here in the same order as in
            // the public constructor, which makes a missing one easy to spot by comparing the two
            // lists.
            Quiet = CloneDefaultElement(lintOptions.Quiet);
            AbortOnError = CloneDefaultElement(lintOptions.AbortOnError);
            CheckReleaseBuilds = CloneDefaultElement(lintOptions.CheckReleaseBuilds);
            IgnoreWarnings = CloneDefaultElement(lintOptions.IgnoreWarnings);
            CheckAllWarnings = CloneDefaultElement(lintOptions.CheckAllWarnings);
            WarningsAsErrors = CloneDefaultElement(lintOptions.WarningsAsErrors);
            Disable = CloneDefaultElement(lintOptions.Disable);
            Enable = CloneDefaultElement(lintOptions.Enable);
            Check = CloneDefaultElement(lintOptions.Check);
            NoLines = CloneDefaultElement(lintOptions.NoLines);
            ShowAll = CloneDefaultElement(lintOptions.ShowAll);
            ExplainIssues = CloneDefaultElement(lintOptions.ExplainIssues);
            // The generic string properties go through the same CloneDefaultElement call as the
            // boolean and array ones.
            LintConfig = CloneDefaultElement(lintOptions.LintConfig);
            TextReport = CloneDefaultElement(lintOptions.TextReport);
            TextOutput = CloneDefaultElement(lintOptions.TextOutput);
            XmlReport = CloneDefaultElement(lintOptions.XmlReport);
            XmlOutput = CloneDefaultElement(lintOptions.XmlOutput);
            HtmlReport = CloneDefaultElement(lintOptions.HtmlReport);
            HtmlOutput = CloneDefaultElement(lintOptions.HtmlOutput);
            Fatal = CloneDefaultElement(lintOptions.Fatal);
            Error = CloneDefaultElement(lintOptions.Error);
            Warning = CloneDefaultElement(lintOptions.Warning);
            Ignore = CloneDefaultElement(lintOptions.Ignore);
            Informational = CloneDefaultElement(lintOptions.Informational);
            Baseline = CloneDefaultElement(lintOptions.Baseline);
            CheckTestSources = CloneDefaultElement(lintOptions.CheckTestSources);
            IgnoreTestSources = CloneDefaultElement(lintOptions.IgnoreTestSources);
            CheckGeneratedSources = CloneDefaultElement(lintOptions.CheckGeneratedSources);
            // Leaving a property out of this list would leave that get-only property null on every
            // clone, because it can be set only in a constructor.
            CheckDependencies = CloneDefaultElement(lintOptions.CheckDependencies);
        }

        /// <summary>
        /// Deeply clones this instance.
        /// </summary>
        /// <returns>A new instance of <see cref="LintOptions"/></returns>
        internal override BaseElement Clone()
        {
            var clonedLintOption = new LintOptions(this);
            // SetCopiedDependencies runs on the new instance only after every property has been
            // assigned.
            clonedLintOption.SetCopiedDependencies();
            return clonedLintOption;
        }
    }
}
