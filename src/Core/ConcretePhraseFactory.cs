namespace Aleator.Core
{
    /// <summary>
    /// Hands each phrase type on to its constructor; a null base phrase makes a new phrase.
    /// </summary>
    public class ConcretePhraseFactory : PhraseFactory
    {
        public override Phrase GetPhrase(PhraseType type, ConcreteProgression progression, Phrase basephrase)
        {
            switch (type)
            {
                case PhraseType.Drum:
                    return new DrumPhrase(progression, (DrumPhrase)basephrase);
                case PhraseType.Bass:
                    return new BassPhrase(progression, (BassPhrase)basephrase);
                case PhraseType.Rhythm:
                    return new RhythmPhrase(progression, (RhythmPhrase)basephrase);
                default:
                    return new MelodyPhrase(progression, (MelodyPhrase)basephrase);
            }
        }
    }
}
