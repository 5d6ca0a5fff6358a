/*
 * Builds a triad on one degree of the current CircleOfFifths mode. The constructor collects root,
 * third and fifth notes from CircleOfFifths.Notes by stacking degrees and wrapping past the
 * seventh. It then chooses a quality token and a Roman-numeral degree from the table for that
 * mode. The mode and notes are read once at construction, so later changes to CircleOfFifths do
 * not alter an existing chord.
 */
namespace Aleator.Core
{
    using System.Collections.Generic;
    using System.Linq;

    public class Chord
    {

        /// <summary>
        /// Lowercase names are minor-quality degrees and uppercase names are major; the Dim and Aug
        /// suffixes mark diminished and augmented degrees, as the constructor's tables use them.
        /// </summary>
        public enum ScaleDegree
        {
            i,
            I,
            ii,
            iiDim,
            II,
            iii,
            III,
            IIIAug,
            iv,
            IV,
            v,
            V,
            vi,
            viDim,
            VI,
            vii,
            viiDim,
            VII
        }

        public enum Token
        {
            Major,
            Minor,
            Diminished,
            Augmented,
            DomSeventh,
            Sixth,
            SuspendedSecond,
            SuspendedFourth,
            SuspendedFourthSixth
        }

        /// <summary>
        /// Seven-entry degree tables, one per mode, indexed by interval - 1 in the matching Name
        /// method.
        /// </summary>
        ScaleDegree[] m_majorScaleDegrees;
        ScaleDegree[] m_minorScaleDegrees;
        ScaleDegree[] m_harmonicMinorScaleDegrees;
        ScaleDegree[] m_melodicMinorScaleDegrees;

        /// <summary>
        /// Each list holds every note in CircleOfFifths.Notes whose Interval matches that chord
        /// member, so it may hold more than one note.
        /// </summary>
        List<ConcreteNote> m_roots;
        List<ConcreteNote> m_thirds;
        List<ConcreteNote> m_fifths;

        ScaleDegree m_degree;

        /// <summary>
        /// The root passed in, used by DisplayName; it is kept apart from m_roots, which are found
        /// by search.
        /// </summary>
        ConcreteNote m_root;

        Token m_token;

        /// <summary>
        /// Only stored and exposed; nothing in this class reorders notes by it.
        /// </summary>
        bool m_isInverted;

        public List<ConcreteNote> Notes;

        public ScaleDegree Degree { get { return m_degree; } }
        public string DisplayName { get { return string.Format("{0}{1} ({2})", Root.Name, m_token.ToString(), Degree.ToString()); } }
        public ConcreteNote Root { get { return m_root; } }
        public bool IsInverted { get { return m_isInverted; } }
        public Token ChordToken { get { return m_token; } }

        public List<ConcreteNote> Roots { get { return m_roots; } }
        public List<ConcreteNote> Thirds { get { return m_thirds; } }
        public List<ConcreteNote> Fifths { get { return m_fifths; } }

        /// <summary>
        /// interval is the 1-based scale degree; the Name methods index their tables with interval
        /// - 1, so a value outside 1 to 7 throws.
        /// </summary>
        public Chord(ConcreteNote root, int interval, bool inverted)
        {

            m_majorScaleDegrees = new[] {
                ScaleDegree.I,
                ScaleDegree.ii,
                ScaleDegree.iii,
                ScaleDegree.IV,
                ScaleDegree.V,
                ScaleDegree.vi,
                ScaleDegree.viiDim
            };

            m_minorScaleDegrees = new[] {
                ScaleDegree.i,
                ScaleDegree.iiDim,
                ScaleDegree.III,
                ScaleDegree.iv,
                ScaleDegree.v,
                ScaleDegree.VI,
                ScaleDegree.VII
            };

            m_harmonicMinorScaleDegrees = new[] {
                ScaleDegree.i,
                ScaleDegree.iiDim,
                ScaleDegree.IIIAug,
                ScaleDegree.iv,
                ScaleDegree.V,
                ScaleDegree.VI,
                ScaleDegree.viiDim
            };

            m_melodicMinorScaleDegrees = new[] {
                ScaleDegree.i,
                ScaleDegree.ii,
                ScaleDegree.IIIAug,
                ScaleDegree.IV,
                ScaleDegree.V,
                ScaleDegree.viDim,
                ScaleDegree.viiDim
            };


            this.Notes = new List<ConcreteNote>();

            // The third and fifth are two and four degrees above the root. Because the root is
            // searched at interval - 1, all three are compared against 0-based Interval values.
            int third = interval + 1;
            int fifth = interval + 3;

            m_root = root;
            m_isInverted = inverted;

            Notes = new List<ConcreteNote>();

            m_roots = new List<ConcreteNote>();
            m_thirds = new List<ConcreteNote>();
            m_fifths = new List<ConcreteNote>();


            // Example: interval 1 matches Interval 0, 2 and 4; interval 6 matches 5, then third 7
            // wraps to 0 and fifth 9 wraps to 2.
            m_roots.AddRange(CircleOfFifths.Notes.Where(n => n.Interval == interval - 1));

            // The third only overflows from interval 6 upward, while the fifth overflows from
            // interval 4 upward (interval 4 gives 7 - 7 = 0).
            if (interval > 5) m_thirds.AddRange(CircleOfFifths.Notes.Where(n => n.Interval == third - 7));
            else m_thirds.AddRange(CircleOfFifths.Notes.Where(n => n.Interval == third));

            if (interval > 3) m_fifths.AddRange(CircleOfFifths.Notes.Where(n => n.Interval == fifth - 7));
            else m_fifths.AddRange(CircleOfFifths.Notes.Where(n => n.Interval == fifth));

            // Notes is ordered as all roots, then thirds, then fifths.
            Notes.AddRange(m_roots);
            Notes.AddRange(m_thirds);
            Notes.AddRange(m_fifths);



            // Locrian sets neither field, so ChordToken and Degree keep their enum default values.
            switch (CircleOfFifths.CurrentModeName)
            {
                case CircleOfFifths.ModeName.Ionian:
                    NameIonianChord(interval);
                    break;

                case CircleOfFifths.ModeName.Aeolian:
                    NameAolianChord(interval);
                    break;

                case CircleOfFifths.ModeName.MelodicMinor:
                    NameMelodicMinorChord(interval);
                    break;

                case CircleOfFifths.ModeName.HarmonicMinor:
                    NameHarmonicMinorChord(interval);
                    break;

                case CircleOfFifths.ModeName.Locrian:
                    break;
            }
        }

        void NameIonianChord(int interval)
        {
            // Degrees 1, 4 and 5 are major, 7 is diminished, and 2, 3 and 6 are minor, in line
            // with m_majorScaleDegrees.
            if (interval == 1 || interval == 4 || interval == 5) m_token = Token.Major;
            else if (interval == 7) m_token = Token.Diminished;
            else m_token = Token.Minor;

            m_degree = m_majorScaleDegrees[interval - 1];
        }

        void NameAolianChord(int interval)
        {
            if (interval == 1 || interval == 4 || interval == 5) m_token = Token.Minor;
            else if (interval == 2) m_token = Token.Diminished;
            else m_token = Token.Major;

            m_degree = m_minorScaleDegrees[interval - 1];
        }

        void NameMelodicMinorChord(int interval)
        {

            // Degrees 1 and 2 are minor, 3 is augmented, 4 and 5 are major, and 6 and 7 are
            // diminished.
            if (interval == 3) m_token = Token.Augmented;
            else if (interval == 4 || interval == 5) m_token = Token.Major;
            else if (interval == 6 || interval == 7) m_token = Token.Diminished;
            else m_token = Token.Minor;

            m_degree = m_melodicMinorScaleDegrees[interval - 1];
        }

        void NameHarmonicMinorChord(int interval)
        {


            // Degrees 1 and 4 are minor, 2 and 7 are diminished, 3 is augmented, and 5 and 6 are
            // major.
            if (interval == 1 || interval == 4) m_token = Token.Minor;
            else if (interval == 2 || interval == 7) m_token = Token.Diminished;
            else if (interval == 3) m_token = Token.Augmented;
            else m_token = Token.Major;

            m_degree = m_harmonicMinorScaleDegrees[interval - 1];

        }

        /// <summary>
        /// The lists are checked as roots, then thirds, then fifths, so the first match wins.
        /// Contains relies on ConcreteNote's equality, and a note outside the chord gives null.
        /// </summary>
        public string GetChordInterval(ConcreteNote n)
        {
            if (m_roots.Contains(n)) return "Root";
            if (m_thirds.Contains(n)) return "3rd";
            if (m_fifths.Contains(n)) return "5th";
            return null;
        }
    }
}
