namespace TriLibCore.Dae.Schema {
    
    // COLLADA 1.4.1 also gives setparam its value (cg_param_type, usertype, array, connect_param);
    // no class of this project uses it, so it is left out.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public class cg_setparam {
        
        private string refField;
        
        private string programField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="token")]
        public string @ref {
            get {
                return this.refField;
            }
            set {
                this.refField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string program {
            get {
                return this.programField;
            }
            set {
                this.programField = value;
            }
        }
    }
}
