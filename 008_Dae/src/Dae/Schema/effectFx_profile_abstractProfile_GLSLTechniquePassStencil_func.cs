namespace TriLibCore.Dae.Schema {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.collada.org/2005/11/COLLADASchema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.4084.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func {
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_funcFunc funcField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_funcRef refField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_funcMask maskField;
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_funcFunc func {
            get {
                return this.funcField;
            }
            set {
                this.funcField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_funcRef @ref {
            get {
                return this.refField;
            }
            set {
                this.refField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_funcMask mask {
            get {
                return this.maskField;
            }
            set {
                this.maskField = value;
            }
        }
    }
}
