/*
 * Java language levels for the compileOptions properties. Each member renders through its
 * Description as the Gradle JavaVersion constant, for example Version_11 as
 * JavaVersion.VERSION_11. The zero member stands for unset, which PropertyEnum refuses to store.
 */
using System.ComponentModel;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Java version written to sourceCompatibility and targetCompatibility.
    /// </summary>
    public enum JavaVersion
    {
        /// <summary>
        /// No version; reserved as the unset value.
        /// </summary>
        [Description("null")]
        None = 0,
        [Description("JavaVersion.VERSION_1_6")]
        Version_1_6,
        [Description("JavaVersion.VERSION_1_7")]
        Version_1_7,
        [Description("JavaVersion.VERSION_1_8")]
        Version_1_8,
        [Description("JavaVersion.VERSION_1_9")]
        Version_1_9,
        [Description("JavaVersion.VERSION_1_10")]
        Version_1_10,
        [Description("JavaVersion.VERSION_11")]
        Version_11,
        [Description("JavaVersion.VERSION_12")]
        Version_12,
        [Description("JavaVersion.VERSION_13")]
        Version_13,
        [Description("JavaVersion.VERSION_14")]
        Version_14,
        [Description("JavaVersion.VERSION_15")]
        Version_15,
        [Description("JavaVersion.VERSION_16")]
        Version_16,
        [Description("JavaVersion.VERSION_17")]
        Version_17,
        [Description("JavaVersion.VERSION_18")]
        Version_18,
        [Description("JavaVersion.VERSION_19")]
        Version_19,
        [Description("JavaVersion.VERSION_20")]
        Version_20,
        [Description("JavaVersion.VERSION_21")]
        Version_21
    }
}
