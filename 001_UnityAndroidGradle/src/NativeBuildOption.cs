/*
 * Models one native build block with an arguments list and a path string, under a block name
 * chosen by the caller. ExternalNativeBuild creates it twice, as cmake and ndkBuild, so both have
 * this shape. Clone copies both properties from the source through CloneDefaultElement and then
 * calls SetCopiedDependencies.
 */
namespace Unity.Android.Gradle
{
    /// <summary>
    /// Common option for native build options. This block define the building process of native codes.
    /// </summary>
    public sealed class NativeBuildOption : BaseBlock
    {
        /// <summary>
        /// Represents the arguments of the native build.
        /// </summary>
        public PropertyStringArray Arguments { get; }
        
        /// <summary>
        /// Represents the path to the native build script.
        /// </summary>
        public PropertyString Path { get; }
        
        /// <summary>
        /// Constructor of the NativeBuildOption block.
        /// </summary>
        /// <param name="name">Name of the block.</param>
        public NativeBuildOption(string name) : base(name)
        {
            // Both properties use fixed names and AssignType.None, so instances differ only in the
            // block name passed in and in the values set later.
            Arguments = InitDefaultElement(new PropertyStringArray("arguments", AssignType.None));
            Path = InitDefaultElement(new PropertyString("path", AssignType.None));
        }
        
        /// <summary>
        /// Copy constructor of the NativeBuildOption block.
        /// </summary>
        /// <param name="nativeBuildOption"></param>
        private NativeBuildOption(NativeBuildOption nativeBuildOption) : base(nativeBuildOption)
        {
            // The two get-only properties are assigned from the source, since they can be set only
            // in a constructor.
            Arguments = CloneDefaultElement(nativeBuildOption.Arguments);
            Path = CloneDefaultElement(nativeBuildOption.Path);
        }

        /// <summary>
        /// Deeply clones this instance.
        /// </summary>
        /// <returns>A new instance of <see cref="NativeBuildOption"/></returns>
        internal override BaseElement Clone()
        {
            var clonedNativeBuildOption = new NativeBuildOption(this);
            // SetCopiedDependencies runs after both properties of the copy are assigned.
            clonedNativeBuildOption.SetCopiedDependencies();
            return clonedNativeBuildOption;
        }
    }
}
