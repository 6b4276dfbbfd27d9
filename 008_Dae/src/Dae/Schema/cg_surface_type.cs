namespace TriLibCore.Dae.Schema {
    
    // In COLLADA 1.4.1 cg_surface_type extends fx_surface_common (init_*, format, size, mip_levels, type) with a
    // generator element; no class of this project uses them, so they are left out.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public class cg_surface_type {
    }
}
