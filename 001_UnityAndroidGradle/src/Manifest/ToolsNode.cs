/*
 * Values of the tools:node attribute, read and written through AttributeEnumString. A member is
 * written as its Description when it has one, otherwise as its name with the first letter
 * lowered, so each member below spells the manifest value it stands for. NotSet is the zero
 * member: AttributeEnumString.Get returns it when the attribute is absent and Set rejects it.
 */
using System.ComponentModel;

namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Manifest merger rule applied to an element and its children.
    /// </summary>
    public enum ToolsNode
    {
        NotSet = 0,
        Merge,
        [Description("merge-only-attributes")]
        MergeOnlyAttributes,
        Remove,
        RemoveAll,
        Replace,
        Strict,
    }
}
