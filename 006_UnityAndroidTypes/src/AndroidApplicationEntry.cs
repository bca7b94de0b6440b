/*
 * Which activity classes the application starts with; both can be chosen at once.
 */
using System;

namespace Unity.Android.Types
{
    [Flags]
    public enum AndroidApplicationEntry
    {
        Activity = 1 << 0,
        GameActivity = 1 << 1
    }
}
