namespace Aleator.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The keys, modes and the notes of the current key. Keys come in three bands of twelve:
    /// Aeolian 0-11, Ionian 12-23 and harmonic minor 24-35. Within a band one step up is the
    /// subdominant (a fourth up) and one step down the dominant, and the same place in the minor
    /// and major bands holds relative keys, so AMinor (0) and CMajor (12) share their notes.
    /// </summary>
    public static class CircleOfFifths
    {
        public enum Key
        {
            AMinor, DMinor, GMinor, CMinor, FMinor, BbMinor, EbMinor, GSharpMinor, CSharpMinor, FSharpMinor, BMinor, EMinor,
            CMajor, FMajor, BbMajor, EbMajor, AbMajor, DbMajor, FSharpMajor, BMajor, EMajor, AMajor, DMajor, GMajor,
            AHarmonicMinor, DHarmonicMinor, GHarmonicMinor, CHarmonicMinor, FHarmonicMinor, BbHarmonicMinor,
            EbHarmonicMinor, GSharpHarmonicMinor, CSharpHarmonicMinor, FSharpHarmonicMinor, BHarmonicMinor, EHarmonicMinor
        }

        public enum ModeName
        {
            Ionian,
            Aeolian,
            MelodicMinor,
            HarmonicMinor,
            Locrian
        }

        public enum ChromaticScaleNote
        {
            C, CSharp, D, DSharp, E, F, FSharp, G, GSharp, A, ASharp, B
        }

        /// <summary>
        /// Semitones above the tonic of each scale degree, in ModeName order.
        /// </summary>
        private static readonly int[][] m_modeSteps =
        {
            new[] { 0, 2, 4, 5, 7, 9, 11 },
            new[] { 0, 2, 3, 5, 7, 8, 10 },
            new[] { 0, 2, 3, 5, 7, 9, 11 },
            new[] { 0, 2, 3, 5, 7, 8, 11 },
            new[] { 0, 1, 3, 5, 6, 8, 10 }
        };

        /// <summary>
        /// MIDI number of middle C; the home octave (octave 0) starts at the first tonic from here.
        /// </summary>
        private const int HomeNote = 60;

        public static ModeName CurrentModeName;

        public static List<ConcreteNote> Notes;

        public static Dictionary<int, Chord> Chords;

        /// <summary>
        /// Lays out Notes for the key in CurrentModeName: one note per scale note from
        /// Session.LowNote to Session.HighNote, with Interval its scale degree 0-6 and Octave counted
        /// from the home tonic. The home octave (Octave 0) comes first, then the others from the
        /// lowest up, so that a chord's first root, third and fifth are in the home octave.
        /// Example: CMajor in Ionian gives MIDI 60 to 71 first, 62 as D, Interval 1, Octave 0, and
        /// 59 as B, Interval 6, Octave -1.
        /// </summary>
        public static void SetKey(string key)
        {
            int number = (int)Enum.Parse(typeof(Key), key);
            // The Ionian band starts on C and the minor bands on A, and each step is a fourth (5
            // semitones) up.
            int tonic = ((number / 12 == 1 ? 0 : 9) + 5 * (number % 12)) % 12;
            int[] steps = m_modeSteps[(int)CurrentModeName];

            var notes = new List<ConcreteNote>();
            for (int noteID = Session.LowNote; noteID <= Session.HighNote; noteID++)
            {
                int fromTonic = noteID - HomeNote - tonic;
                int interval = Array.IndexOf(steps, (fromTonic % 12 + 12) % 12);
                if (interval < 0)
                    continue;

                var chromatic = (ChromaticScaleNote)(noteID % 12);
                notes.Add(new ConcreteNote(chromatic, chromatic.ToString().Replace("Sharp", "#"), noteID, interval,
                    (int)Math.Floor(fromTonic / 12.0)));
            }
            Notes = notes.OrderBy(n => n.Octave != 0).ToList();
        }
    }
}
