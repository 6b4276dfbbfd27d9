namespace TriLibCore.Dae.Schema {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.collada.org/2005/11/COLLADASchema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.4084.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class effectFx_profile_abstractProfile_CGTechniquePassShader {
        private fx_annotate_common[] annotateField;
        private effectFx_profile_abstractProfile_CGTechniquePassShaderCompiler_target compiler_targetField;
        private string compiler_optionsField;
        private effectFx_profile_abstractProfile_CGTechniquePassShaderName nameField;
        private effectFx_profile_abstractProfile_CGTechniquePassShaderBind[] bindField;
        private cg_pipeline_stage stageField;
        private bool stageFieldSpecified;
        [System.Xml.Serialization.XmlElementAttribute("annotate")]
        public fx_annotate_common[] annotate {
            get {
                return this.annotateField;
            }
            set {
                this.annotateField = value;
            }
        }
        public effectFx_profile_abstractProfile_CGTechniquePassShaderCompiler_target compiler_target {
            get {
                return this.compiler_targetField;
            }
            set {
                this.compiler_targetField = value;
            }
        }
        public string compiler_options {
            get {
                return this.compiler_optionsField;
            }
            set {
                this.compiler_optionsField = value;
            }
        }
        public effectFx_profile_abstractProfile_CGTechniquePassShaderName name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("bind")]
        public effectFx_profile_abstractProfile_CGTechniquePassShaderBind[] bind {
            get {
                return this.bindField;
            }
            set {
                this.bindField = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public cg_pipeline_stage stage {
            get {
                return this.stageField;
            }
            set {
                this.stageField = value;
            }
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool stageSpecified {
            get {
                return this.stageFieldSpecified;
            }
            set {
                this.stageFieldSpecified = value;
            }
        }
    }
}
