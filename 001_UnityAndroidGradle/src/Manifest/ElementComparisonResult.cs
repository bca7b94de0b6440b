/*
 * Records the outcome of comparing two elements during a merge: which two were compared and a flag
 * set of what they share, with checks for whether a stored pair matches, in either order, by
 * reference.
 */
using System;

namespace Unity.Android.Gradle.Manifest
{
  class ElementComparisonResult
  {
    public ElementMatchScore MatchScore { get; }
    public BaseElement First { get; }
    public BaseElement Second { get; }

    public ElementComparisonResult(BaseElement first, BaseElement second, ElementMatchScore matchScore)
    {
      First = first;
      Second = second;
      MatchScore = matchScore;
    }

    public bool IsComparingElements(BaseElement first, BaseElement second)
    {
      // Compares by reference, so equal but separate elements count as different.
      return ReferenceEquals(first, First) && ReferenceEquals(second, Second);
    }

    public bool IsComparingElementsReverse(BaseElement first, BaseElement second)
    {
      // Same check with the arguments swapped, so a pair compared as (b, a) is still found.
      return ReferenceEquals(first, Second) && ReferenceEquals(second, First);
    }

    /// <summary>
    /// Flags combine: an element with the same name and the same attributes scores SameName |
    /// SameAttributes, which is 3.
    /// </summary>
    [Flags]
    internal enum ElementMatchScore
    {
      None = 0,
      SameName = 1 << 0,
      SameAttributes = 1 << 1,
      SameChildrenNames = 1 << 2,
      SameChildrenAttributes = 1 << 3,
    }
  }
}
