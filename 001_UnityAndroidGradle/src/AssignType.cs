/*
 * How a property is written after its name; Property<T>.ToString maps each value to its form, and
 * the XML metadata stores the member name.
 */
namespace Unity.Android.Gradle
{
    /// <summary>
    /// Assignment form of a property: name value, name = value, name += value, name : value,
    /// name(value), name [value], name = [value] or name.set(value).
    /// </summary>
    public enum AssignType
    {
        None,
        Equals,
        PlusEquals,
        Column,
        Parentheses,
        Brackets,
        EqualsBrackets,
        SetFunction
    }
}
