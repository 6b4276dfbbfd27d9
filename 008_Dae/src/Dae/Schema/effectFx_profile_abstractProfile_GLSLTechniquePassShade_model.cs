namespace TriLibCore.Dae.Schema {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.collada.org/2005/11/COLLADASchema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.4084.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class effectFx_profile_abstractProfile_GLSLTechniquePassShade_model {
        private gl_shade_model_type valueField;
        private string paramField;
        public effectFx_profile_abstractProfile_GLSLTechniquePassShade_model() {
            this.valueField = gl_shade_model_type.SMOOTH;
        }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(gl_shade_model_type.SMOOTH)]
        public gl_shade_model_type value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string param {
            get {
                return this.paramField;
            }
            set {
                this.paramField = value;
            }
        }
    }
}
