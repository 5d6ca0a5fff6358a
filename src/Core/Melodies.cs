using System.Xml.Serialization;

namespace Aleator.Core
{

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Melodies
    {

        private Melody[] melodyField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Melody")]
        public Melody[] Melody
        {
            get
            {
                return this.melodyField;
            }
            set
            {
                this.melodyField = value;
            }
        }
    }


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class Melody: System.ICloneable
    {

        private MelodyCluster[] clusterField;

        private byte compositionIDField;

        private byte melodyIDField;

        private byte sequenceIDField;

        private byte progressionIDField;

        private bool progressionIDFieldSpecified;

        private byte multiplierField;

        private bool multiplierFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Cluster")]
        public MelodyCluster[] Cluster
        {
            get
            {
                return this.clusterField;
            }
            set
            {
                this.clusterField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte CompositionID
        {
            get
            {
                return this.compositionIDField;
            }
            set
            {
                this.compositionIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte MelodyID
        {
            get
            {
                return this.melodyIDField;
            }
            set
            {
                this.melodyIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte SequenceID
        {
            get
            {
                return this.sequenceIDField;
            }
            set
            {
                this.sequenceIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte ProgressionID
        {
            get
            {
                return this.progressionIDField;
            }
            set
            {
                this.progressionIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProgressionIDSpecified
        {
            get
            {
                return this.progressionIDFieldSpecified;
            }
            set
            {
                this.progressionIDFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte Multiplier
        {
            get
            {
                return this.multiplierField;
            }
            set
            {
                this.multiplierField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultiplierSpecified
        {
            get
            {
                return this.multiplierFieldSpecified;
            }
            set
            {
                this.multiplierFieldSpecified = value;
            }
        }

        public object Clone()
        {
            // Shallow copy
            return MemberwiseClone();
        }

        // Shows the total number of beats in this melody.
        private int m_totalBeats;
        public int TotalBeats
        {
            set
            {
                m_totalBeats = value;
            }
            get
            {
                return m_totalBeats;
            }
        }
    }


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class MelodyCluster : System.ICloneable
    {

        private byte clusterIDField;

        private byte beatsField;

        private bool beatsFieldSpecified;

        private string notesField;

        private byte multiplierField;

        private bool multiplierFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte ClusterID
        {
            get
            {
                return this.clusterIDField;
            }
            set
            {
                this.clusterIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte Beats
        {
            get
            {
                return this.beatsField;
            }
            set
            {
                this.beatsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BeatsSpecified
        {
            get
            {
                return this.beatsFieldSpecified;
            }
            set
            {
                this.beatsFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Notes
        {
            get
            {
                return this.notesField;
            }
            set
            {
                this.notesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte Multiplier
        {
            get
            {
                return this.multiplierField;
            }
            set
            {
                this.multiplierField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultiplierSpecified
        {
            get
            {
                return this.multiplierFieldSpecified;
            }
            set
            {
                this.multiplierFieldSpecified = value;
            }
        }

        public object Clone()
        {
            // Shallow copy
            return MemberwiseClone();
        }

        // Grid Boxes start numbering at 0
        private int m_location;
        public int Location
        {
            get
            {
                return m_location;
            }
            set
            {
                m_location = value;
            }
        }

        // Grid Boxes start numbering at 0
        private int m_measure;
        public int Measure
        {
            get
            {
                return m_measure;
            }
            set
            {
                m_measure = value;
            }
        }

        // This section was built to build bass lines but not sure we need it.  
        private System.Collections.Generic.Dictionary<int, string> m_beatDictionary;
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Collections.Generic.Dictionary<int, string> BeatDictionary
        {
            get
            {
                return m_beatDictionary;
            }
            set
            {
                m_beatDictionary = value;
            }
        }
    }
}
