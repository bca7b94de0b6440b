/*
 * Wraps a whole manifest document as its XML prolog plus the root Manifest element. The copy
 * constructor clones both parts through ManifestUtils.CloneElement, and ICloneable.Clone delegates
 * to the internal Clone, which calls that copy constructor.
 */
using System;

namespace Unity.Android.Gradle.Manifest
{
    public sealed class AndroidManifestFile : ICloneable
    {
        public XmlProlog Xml      { get; internal set; }
        public Manifest  Manifest { get; internal set; }

        public AndroidManifestFile()
        {
            Xml      = new XmlProlog();
            Manifest = new Manifest();
        }

        public AndroidManifestFile(AndroidManifestFile androidManifestFile)
        {
            Xml      = ManifestUtils.CloneElement(androidManifestFile.Xml);
            Manifest = ManifestUtils.CloneElement(androidManifestFile.Manifest);
        }

        /// <summary>
        /// The explicit interface version returns a plain object, while callers inside the assembly
        /// get the typed result from the internal Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        internal AndroidManifestFile Clone()
        {
            return new AndroidManifestFile(this);
        }
    }
}
