namespace Aleator.Core
{
    using System.Collections.Generic;

    /// <summary>
    /// The base of a progression: a run of scale degrees in one key and meter, with the chords they
    /// make and the drum, bass, rhythm and melody phrases played over them.
    /// </summary>
    public abstract class Progression
    {
        public abstract ProgressionDegree[] Degree { get; set; }
        public abstract byte CompositionID { get; set; }
        public abstract byte ProgressionID { get; set; }
        public abstract byte Numerator { get; set; }
        public abstract bool NumeratorSpecified { get; set; }
        public abstract bool Crash { get; set; }
        public abstract bool CrashSpecified { get; set; }
        public abstract Composition Composition { get; set; }
        public abstract Dictionary<int, Chord> Chords { get; }
        public abstract string ScaleDegrees { get; set; }
        public abstract DrumPhrase DrumPhrase { get; set; }
        public abstract BassPhrase BassPhrase { get; set; }
        public abstract RhythmPhrase RhythmPhrase { get; set; }
        public abstract MelodyPhrase MelodyPhrase { get; set; }
        public abstract int Multiplier { get; set; }
        public abstract int TotalBeats { get; set; }
        public abstract int TotalMeasures { get; }
        public abstract List<ConcreteNote> Notes { get; set; }
        public abstract List<Melody> Melodies { get; set; }
        public abstract int CurrentMeasure { get; set; }
        public abstract int BeatsPerCycle { get; set; }
        public abstract int SequenceID { get; set; }
        public abstract CircleOfFifths.Key Key { get; set; }

        public abstract void LoadMelodies();
        protected abstract void LoadClusters(Melody m);
    }
}
