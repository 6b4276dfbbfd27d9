namespace TriLibCore.Dae.Schema {
    
    // In COLLADA 1.4.1 cg_samplerDEPTH extends fx_samplerDEPTH_common (source, wrap, filters, border_color, mipmap);
    // no class of this project uses that base, so it is left out.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public class cg_samplerDEPTH {
    }
}
