namespace melvimex
{
    /// <summary>
    /// A source made by mixing other sources (its inputs), like Graph. An input's Parent is the
    /// MixElement that holds it, and the whole tree locks on the root's lock.
    /// </summary>
    public abstract class MixElement : SourceElement
    {
        public MixElement()
            : base()
        {
        }

        public abstract int GetInputCount();

        public abstract SourceElement GetInput(int index);

        public abstract void AddInput(SourceElement input);

        public abstract void RemoveInput(int index);

        public abstract void RemoveInput(SourceElement input);

        public abstract void RemoveAllInput();
    }
}
