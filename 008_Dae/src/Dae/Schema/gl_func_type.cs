namespace TriLibCore.Dae.Schema {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public enum gl_func_type {
        
        NEVER,
        
        LESS,
        
        LEQUAL,
        
        EQUAL,
        
        GREATER,
        
        NOTEQUAL,
        
        GEQUAL,
        
        ALWAYS
    }
}
