/*
 * Records one pairing of two elements with its match flags and count of identical children, and
 * answers whether it concerns a given pair in stored or swapped order.
 */
using System;

namespace Unity.Android.Gradle
{
    internal class ElementComparisonResult
    {
        [Flags]
        internal enum ElementMatchScore
        {
            None              = 0,
            SameName          = 1 << 0,
            SameChildrenNames = 1 << 1,
            ChildrenIdentical = 1 << 2,
            Identical         = 1 << 3
        }

        private readonly int m_IdenticalChildren;

        public ElementMatchScore MatchScore { get; }
        /// <summary>
        /// The flag value plus the identical-children count: SameName and SameChildrenNames (3)
        /// with 2 identical children gives 5. Identical alone is 8, above the 7 of all lower flags
        /// combined.
        /// </summary>
        public int MatchPoints => (int)MatchScore + m_IdenticalChildren;
        public BaseElement First { get; }
        public BaseElement Second { get; }

        public ElementComparisonResult(BaseElement first, BaseElement second, ElementMatchScore matchScore, int identicalChildren)
        {
            First = first;
            Second = second;
            MatchScore = matchScore;
            m_IdenticalChildren = identicalChildren;
        }

        public bool IsComparingElements(BaseElement first, BaseElement second)
        {
            // Compares by reference and in stored order; IsComparingElementsReverse checks the
            // swapped order.
            return first == First && second == Second;
        }

        public bool IsComparingElementsReverse(BaseElement first, BaseElement second)
        {
            return first == Second && second == First;
        }
    }
}
