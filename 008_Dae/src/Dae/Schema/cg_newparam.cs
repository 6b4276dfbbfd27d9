namespace TriLibCore.Dae.Schema {
    
    // COLLADA 1.4.1 also gives newparam a modifier and its value (cg_param_type, usertype, array);
    // no class of this project uses them, so they are left out.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public class cg_newparam {
        
        private fx_annotate_common[] annotateField;
        
        private string semanticField;
        
        private string sidField;
        
        [System.Xml.Serialization.XmlElementAttribute("annotate")]
        public fx_annotate_common[] annotate {
            get {
                return this.annotateField;
            }
            set {
                this.annotateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="NCName")]
        public string semantic {
            get {
                return this.semanticField;
            }
            set {
                this.semanticField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="token")]
        public string sid {
            get {
                return this.sidField;
            }
            set {
                this.sidField = value;
            }
        }
    }
}
