using System.Linq;

namespace Aleator.Core {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ConcreteProgression : Progression {
        
        private ProgressionDegree[] degreeField;
        
        private byte compositionIDField;
        
        private byte progressionIDField;
        
        private byte numeratorField;
        
        private bool numeratorFieldSpecified;
        
        private bool crashField;
        
        private bool crashFieldSpecified;
        
        static System.Xml.XmlDocument m_doc;
        static System.Xml.XmlNode m_root;
        static System.Xml.XmlNodeList m_melodyList;
        System.Xml.XmlNodeList m_clusterList;

        private Composition m_composition;
        
        [System.Xml.Serialization.XmlElementAttribute("Degree")]
        public override ProgressionDegree[] Degree {
            get {
                return this.degreeField;
            }
            set {
                this.degreeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public override byte CompositionID {
            get {
                return this.compositionIDField;
            }
            set {
                this.compositionIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public override byte ProgressionID {
            get {
                return this.progressionIDField;
            }
            set {
                this.progressionIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public override byte Numerator {
            get {
                return this.numeratorField;
            }
            set {
                this.numeratorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override bool NumeratorSpecified {
            get {
                return this.numeratorFieldSpecified;
            }
            set {
                this.numeratorFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public override bool Crash {
            get {
                return this.crashField;
            }
            set {
                this.crashField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override bool CrashSpecified {
            get {
                return this.crashFieldSpecified;
            }
            set {
                this.crashFieldSpecified = value;
            }
        }

        public ConcreteProgression() {
            this.Notes = new System.Collections.Generic.List<ConcreteNote>();
            this.Melodies = new System.Collections.Generic.List<Melody>();

            if (m_doc == null) {
                m_doc = new System.Xml.XmlDocument();
                m_doc.LoadXml(Aleator.Properties.Resources.Melody);
                m_root = m_doc.SelectSingleNode("/Melodies");
            } 
        }

        public override void LoadMelodies() {
            int total_beats = 0;

            string sFilter = string.Format("//Melody[@CompositionID='{0}' and @SequenceID='{1}']", this.CompositionID, this.SequenceID);            
            m_melodyList = m_root.SelectNodes(sFilter);

            foreach (System.Xml.XmlNode nMelody in m_melodyList) {
                byte melodyid = byte.Parse(nMelody.Attributes.GetNamedItem("MelodyID").InnerText);

                Melody m = new Melody();

                if (nMelody.Attributes.GetNamedItem("ProgressionID") != null) {
                    m.MelodyID = melodyid;
                    m.CompositionID = byte.Parse(nMelody.Attributes.GetNamedItem("CompositionID").InnerText);
                    m.ProgressionID = byte.Parse(nMelody.Attributes.GetNamedItem("ProgressionID").InnerText);
                    m.SequenceID = byte.Parse(nMelody.Attributes.GetNamedItem("SequenceID").InnerText);

                    if (nMelody.Attributes.GetNamedItem("Multiplier") != null)
                        m.Multiplier = byte.Parse(nMelody.Attributes.GetNamedItem("Multiplier").InnerText);
                    else
                        m.Multiplier = 1;

                    m_clusterList = nMelody.ChildNodes;
                    if (m_clusterList.Count > 0)
                        this.LoadClusters(m);

                    // A zero Multiplier keeps one pass; MelodyPhrase repeats it to fill the
                    // progression.
                    if (m.Multiplier > 0)
                        m.TotalBeats *= m.Multiplier;
                } else {
                    ConcreteProgression p = Composition.Progressions.Where(p2 => p2.CompositionID == this.CompositionID && p2.ProgressionID == this.ProgressionID).First();
                    m = (Melody)p.Melodies.Where(ml => ml.MelodyID == melodyid).First().Clone();
                }

                total_beats += m.TotalBeats;
                this.Melodies.Add(m);
            }

            if (total_beats > 0 && this.TotalBeats % total_beats > 0)
                throw new System.Exception("Invalid XML: Progression beat total is not divisible by melody beat total.");
        }

        protected override void LoadClusters(Melody m) {
            m.Cluster = new MelodyCluster[m_clusterList.Count];
            int idx = 0;
            int melody_beats = 0;

            if (m_melodies.Where(ml => ml.ProgressionID == this.ProgressionID).Count() > 0)
                melody_beats = m_melodies.Where(ml => ml.ProgressionID == this.ProgressionID).Select(ml => ml.TotalBeats).Sum();

            foreach (System.Xml.XmlNode n in m_clusterList) {
                MelodyCluster mcluster = new MelodyCluster();
                mcluster.ClusterID = byte.Parse(n.Attributes.GetNamedItem("ClusterID").InnerText);

                mcluster.Location = m.TotalBeats + melody_beats;

                if (n.Attributes.GetNamedItem("Beats") != null) {
                    mcluster.Beats = byte.Parse(n.Attributes.GetNamedItem("Beats").InnerText);

                    if (n.Attributes.GetNamedItem("Notes") != null)
                        mcluster.Notes = n.Attributes.GetNamedItem("Notes").InnerText;
                    else
                        mcluster.Notes = m.Cluster.Where(cl => cl.ClusterID == mcluster.ClusterID).Select(cl => cl.Notes).First();

                    if (n.Attributes.GetNamedItem("Multiplier") != null)
                        mcluster.Multiplier = byte.Parse(n.Attributes.GetNamedItem("Multiplier").InnerText);
                    else
                        mcluster.Multiplier = 1;
                } else {
                    mcluster = (MelodyCluster)m.Cluster.Where(cl => cl.ClusterID == mcluster.ClusterID).First().Clone();
                    mcluster.Location = m.TotalBeats + melody_beats;
                }

                m.TotalBeats += mcluster.Beats * mcluster.Multiplier;

                m.Cluster[idx++] = mcluster;
            }
        }

        public override Composition Composition {
            get {
                return m_composition;
            }
            set {
                m_composition = value;
            }
        }

        System.Collections.Generic.Dictionary<int, Chord> m_chords;
        public override System.Collections.Generic.Dictionary<int, Chord> Chords {
            get {
                if (m_chords == null)
                    m_chords = new System.Collections.Generic.Dictionary<int, Chord>();
                return m_chords;
            }
        }

        string m_scaledegrees;
        public override string ScaleDegrees {
            get { return m_scaledegrees; }
            set { m_scaledegrees = value; }
        }

        DrumPhrase m_drumphrase;
        public override DrumPhrase DrumPhrase {
            get { return m_drumphrase; }
            set { m_drumphrase = value; }
        }

        BassPhrase m_bassPhrase;
        public override BassPhrase BassPhrase {
            get { return m_bassPhrase; }
            set { m_bassPhrase = value; }
        }

        RhythmPhrase m_rhythmPhrase;
        public override RhythmPhrase RhythmPhrase {
            get { return m_rhythmPhrase; }
            set { m_rhythmPhrase = value; }
        }

        MelodyPhrase m_melodyPhrase;
        public override MelodyPhrase MelodyPhrase {
            get { return m_melodyPhrase; }
            set { m_melodyPhrase = value; }
        }

        int m_multiplier;
        public override int Multiplier {
            get { return m_multiplier; }
            set { m_multiplier = value; }
        }

        int m_totalBeats;
        public override int TotalBeats {
            get { return m_totalBeats; }
            set { m_totalBeats = value; }
        }

        public override int TotalMeasures {
            get {
                return this.TotalBeats / this.Numerator;
            }
        }

        System.Collections.Generic.List<ConcreteNote> m_notes;
        public override System.Collections.Generic.List<ConcreteNote> Notes {
            get {
                return m_notes;
            }
            set {
                m_notes = value;
            }
        }

        System.Collections.Generic.List<Melody> m_melodies;
        public override System.Collections.Generic.List<Melody> Melodies {
            get {
                return m_melodies;
            }
            set {
                m_melodies = value;
            }
        }

        int m_currentMeasure;
        public override int CurrentMeasure {
            get {
                return m_currentMeasure;
            }
            set {
                m_currentMeasure = value;
            }
        }

        int m_beatsPerCycle;
        public override int BeatsPerCycle {
            get {
                return m_beatsPerCycle;
            }
            set {
                m_beatsPerCycle = value;
            }
        }

        int m_sequenceId;
        public override int SequenceID {
            get {
                return m_sequenceId;
            }
            set {
                m_sequenceId = value;
            }
        }

        private CircleOfFifths.Key m_key;
        public override CircleOfFifths.Key Key {
            get {
                return m_key;
            }
            set {
                m_key = value;
            }
        }
    }
}
