namespace Aleator.Core {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Progressions {
        
        private ConcreteProgression[] progressionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Progression")]
        public ConcreteProgression[] Progression {
            get {
                return this.progressionField;
            }
            set {
                this.progressionField = value;
            }
        }
    }
}
