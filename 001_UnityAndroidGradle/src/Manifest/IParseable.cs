/*
 * Parsing side of a manifest tag operator. Parser asks it for a fresh element of the tag's type,
 * for the child tag names it understands, and to attach each parsed child to its parent element.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Implemented by operators that can build elements of their tag from XML.
    /// </summary>
    interface IParseable : IOperator
    {
        /// <summary>
        /// Returns a new, empty element of the type handled by this operator.
        /// </summary>
        BaseElement CreateElement();

        /// <summary>
        /// Tag names that are parsed as typed children; any other child tag becomes a custom
        /// element.
        /// </summary>
        string[] GetSupportedChildrenNames();

        /// <summary>
        /// Attaches a parsed child element to the matching list or slot of parent.
        /// </summary>
        void SetChild(BaseElement parent, BaseElement child);
    }
}
