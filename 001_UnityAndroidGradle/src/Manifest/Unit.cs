/*
 * Dimension units accepted by AttributeUnit, e.g. the "pt" of "72pt". AttributeUnit writes a
 * member as its name in lower case and parses the letters of a value back ignoring case, so each
 * member name spells the Android dimension suffix it stands for.
 */
namespace Unity.Android.Gradle.Manifest
{
    /// <summary>
    /// Unit of a dimension value such as "23sp" or "72pt".
    /// </summary>
    public enum Unit
    {
        /// <summary>Pixels.</summary>
        Px,
        /// <summary>Density-independent pixels.</summary>
        Dp,
        /// <summary>Scale-independent pixels.</summary>
        Sp,
        /// <summary>Points, 1/72 of an inch.</summary>
        Pt,
        /// <summary>Inches.</summary>
        In,
        /// <summary>Millimeters.</summary>
        Mm,
    }
}
