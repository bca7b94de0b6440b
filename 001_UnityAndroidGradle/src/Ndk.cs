/*
 * Models an ndk block with a single abiFilters string-array property, which Flavor holds as a
 * nested block. The constructor registers the property through InitDefaultElement. Clone builds a
 * copy of it through CloneDefaultElement and then calls SetCopiedDependencies.
 */
namespace Unity.Android.Gradle
{
    /// <summary>
    /// Ndk block in gradle android block.
    /// </summary>
    public sealed class Ndk : BaseBlock
    {
        /// <summary>
        /// Represents the abiFilters property in the ndk block.
        /// </summary>
        public PropertyStringArray AbiFilters { get; }

        /// <summary>
        /// Ndk element block constructor.
        /// </summary>
        public Ndk() : base("ndk")
        {
            // abiFilters holds a list of strings, so it uses the string-array property with
            // AssignType.None.
            AbiFilters = InitDefaultElement(new PropertyStringArray("abiFilters", AssignType.None));
        }

        /// <summary>
        /// Copy constructor of <see cref="Ndk"/>.
        /// </summary>
        /// <param name="ndk">Object to be cloned.</param>
        private Ndk(Ndk ndk) : base(ndk)
        {
            AbiFilters = CloneDefaultElement(ndk.AbiFilters);
        }

        /// <summary>
        /// Deeply clones this instance.
        /// </summary>
        /// <returns>A new instance of <see cref="Ndk"/></returns>
        internal override BaseElement Clone()
        {
            var clonedNdk = new Ndk(this);
            clonedNdk.SetCopiedDependencies();
            return clonedNdk;
        }
    }
}
