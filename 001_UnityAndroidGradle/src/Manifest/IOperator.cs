/*
 * Marker interface shared by every manifest tag operator. OperatorFactory keeps one IOperator per
 * tag name and hands it out cast to one of the narrower operator interfaces (IParseable,
 * ISerializable or IMergeable), all of which derive from this one.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Common base of the manifest operator interfaces. It declares no members; it only lets the
    /// operators of all tags be stored in one table and constrains OperatorFactory.GetOperator.
    /// </summary>
    interface IOperator
    {
    }
}
