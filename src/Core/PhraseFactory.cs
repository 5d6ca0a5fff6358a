namespace Aleator.Core
{
    /// <summary>
    /// Makes the phrases of a progression, each new or copied from a base phrase.
    /// </summary>
    public abstract class PhraseFactory
    {
        public enum PhraseType
        {
            Drum,
            Bass,
            Rhythm,
            Melody
        }

        public abstract Phrase GetPhrase(PhraseType type, ConcreteProgression progression, Phrase basephrase);
    }
}
