/*
 * Models a compileOptions block with two Java version properties, sourceCompatibility and
 * targetCompatibility, each built with AssignType.None. The public constructor creates both
 * properties and passes each to InitDefaultElement. The private copy constructor takes both from a
 * source instance through CloneDefaultElement. Clone runs that copy constructor and then calls
 * SetCopiedDependencies on the new block.
 */
using NiceIO;
using System;
using System.Linq;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Compile options for Gradle.
    /// </summary>
    public sealed class CompileOptions : BaseBlock
    {
        /// <summary>
        /// Represents sourceCompatibility element in compileOptions block. Type: <see cref="JavaVersion"/>.
        /// </summary>
        public PropertyEnum<JavaVersion> SourceCompatibility { get; }

        /// <summary>
        /// Represents targetCompatibility element in compileOptions block. Type: <see cref="JavaVersion"/>.
        /// </summary>
        public PropertyEnum<JavaVersion> TargetCompatibility { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompileOptions"/> class.
        /// </summary>
        public CompileOptions() : base("compileOptions")
        {
            // Each property is passed through InitDefaultElement and the returned object is kept,
            // so the public getter yields whatever that call returns rather than the object built
            // on this line.
            SourceCompatibility = InitDefaultElement(new PropertyEnum<JavaVersion>("sourceCompatibility", AssignType.None));
            TargetCompatibility = InitDefaultElement(new PropertyEnum<JavaVersion>("targetCompatibility", AssignType.None));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompileOptions"/> class from another instance.
        /// </summary>
        /// <param name="compileOptions"></param>
        private CompileOptions(CompileOptions compileOptions) : base(compileOptions)
        {
            // Both get-only properties can be assigned only in a constructor, so leaving one out
            // here would leave it null on every clone.
            SourceCompatibility = CloneDefaultElement(compileOptions.SourceCompatibility);
            TargetCompatibility = CloneDefaultElement(compileOptions.TargetCompatibility);
        }

        /// <summary>
        /// Deeply clones this instance.
        /// </summary>
        /// <returns>A new instance of <see cref="CompileOptions"/></returns>
        internal override BaseElement Clone()
        {
            var clonedCompileOptions = new CompileOptions(this);
            // SetCopiedDependencies runs only after the copy constructor has assigned both
            // properties of the new instance.
            clonedCompileOptions.SetCopiedDependencies();
            return clonedCompileOptions;
        }
    }
}
