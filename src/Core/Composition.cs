namespace Aleator.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// One movement of the suite: its mode, key and meter, and the progressions it plays in order.
    /// </summary>
    public class Composition
    {
        private static PhraseFactory m_phraseFactory = new ConcretePhraseFactory();
        private static XmlNode m_progressionRoot;

        public Composition()
        {
            Progressions = new List<ConcreteProgression>();
        }

        public byte CompositionID { get; set; }
        public string Name { get; set; }
        public string Mode { get; set; }
        public CircleOfFifths.Key KeySignature { get; set; }
        public byte Numerator { get; set; }
        public List<ConcreteProgression> Progressions { get; set; }
        public ConcreteProgression CurrentProgression { get; set; }

        /// <summary>
        /// Builds the progression whose ID the node holds from the Progression data, in the current
        /// key: each degree's chord keyed by the beat it starts on, the melodies of its place in the
        /// composition, then its drum, bass, rhythm and melody phrases, Drum first because the others
        /// read its rhythm. A progression that came before in this composition hands its phrases on
        /// as base phrases.
        /// </summary>
        public void LoadProgression(XmlNode progressionNode)
        {
            if (m_progressionRoot == null)
            {
                var doc = new XmlDocument();
                doc.LoadXml(Properties.Resources.Progression);
                m_progressionRoot = doc.SelectSingleNode("/Progressions");
            }

            byte progressionID = byte.Parse(progressionNode.InnerText);
            XmlNode data = m_progressionRoot.SelectSingleNode(string.Format("Progression[@ProgressionID='{0}']", progressionID));

            var progression = new ConcreteProgression();
            progression.Composition = this;
            progression.CompositionID = CompositionID;
            progression.ProgressionID = progressionID;
            progression.Numerator = Numerator;
            progression.Key = KeySignature;
            progression.SequenceID = Progressions.Count + 1;
            progression.Degree = data.SelectNodes("Degree").Cast<XmlNode>()
                .Select(d => new ProgressionDegree { Beats = byte.Parse(d.Attributes.GetNamedItem("Beats").InnerText), Value = d.InnerText })
                .ToArray();

            int beat = 0;
            foreach (ProgressionDegree degree in progression.Degree)
            {
                int interval = int.Parse(degree.Value);
                ConcreteNote root = CircleOfFifths.Notes.First(n => n.Octave == Session.HomeOctave && n.Interval == interval - 1);
                progression.Chords.Add(beat, new Chord(root, interval, false));
                beat += degree.Beats;
            }
            progression.TotalBeats = beat;
            progression.ScaleDegrees = string.Join(" ", progression.Chords.Values.Select(c => c.Degree.ToString()));

            progression.LoadMelodies();

            ConcreteProgression earlier = Progressions.FirstOrDefault(p => p.ProgressionID == progressionID);
            progression.DrumPhrase = (DrumPhrase)m_phraseFactory.GetPhrase(PhraseFactory.PhraseType.Drum, progression, earlier?.DrumPhrase);
            progression.BassPhrase = (BassPhrase)m_phraseFactory.GetPhrase(PhraseFactory.PhraseType.Bass, progression, earlier?.BassPhrase);
            progression.RhythmPhrase = (RhythmPhrase)m_phraseFactory.GetPhrase(PhraseFactory.PhraseType.Rhythm, progression, earlier?.RhythmPhrase);
            progression.MelodyPhrase = (MelodyPhrase)m_phraseFactory.GetPhrase(PhraseFactory.PhraseType.Melody, progression, earlier?.MelodyPhrase);

            Progressions.Add(progression);
        }
    }
}
