namespace Aleator.Core {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Rhythms {
        
        private Rhythm[] rhythmField;
        
        [System.Xml.Serialization.XmlElementAttribute("Rhythm")]
        public Rhythm[] Rhythm {
            get {
                return this.rhythmField;
            }
            set {
                this.rhythmField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class Rhythm {
        
        private byte rhythmIDField;
        
        private byte rhythmTypeField;
        
        private string rhythmNameField;
        
        private byte measureWeightField;
        
        private bool measureWeightFieldSpecified;
        
        private byte phraseWeightField;
        
        private bool phraseWeightFieldSpecified;
        
        private string distributionField;
        
        public byte RhythmID {
            get {
                return this.rhythmIDField;
            }
            set {
                this.rhythmIDField = value;
            }
        }
        
        public byte RhythmType {
            get {
                return this.rhythmTypeField;
            }
            set {
                this.rhythmTypeField = value;
            }
        }
        
        public string RhythmName {
            get {
                return this.rhythmNameField;
            }
            set {
                this.rhythmNameField = value;
            }
        }
        
        public byte MeasureWeight {
            get {
                return this.measureWeightField;
            }
            set {
                this.measureWeightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MeasureWeightSpecified {
            get {
                return this.measureWeightFieldSpecified;
            }
            set {
                this.measureWeightFieldSpecified = value;
            }
        }
        
        public byte PhraseWeight {
            get {
                return this.phraseWeightField;
            }
            set {
                this.phraseWeightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhraseWeightSpecified {
            get {
                return this.phraseWeightFieldSpecified;
            }
            set {
                this.phraseWeightFieldSpecified = value;
            }
        }
        
        public string Distribution {
            get {
                return this.distributionField;
            }
            set {
                this.distributionField = value;
            }
        }
    }
}
