/*
 * A block the model has no class for, such as a maven repository, an 'if' statement or a task. It
 * keeps its name and either a raw body or the elements added to it.
 */
namespace Unity.Android.Gradle
{
    public sealed class Block : BaseBlock
    {
        public Block(string name) : base(name)
        {
        }

        /// <summary>
        /// Block with a raw body, for example new Block("maven", "url 'https://...'").
        /// </summary>
        public Block(string name, string rawValue) : base(name)
        {
            SetRaw(rawValue);
        }

        private Block(Block block) : base(block)
        {
        }

        internal override BaseElement Clone()
        {
            var newElement = new Block(this);
            GradleUtils.SetCopiedDependencies(newElement);
            return newElement;
        }
    }
}
