using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace TriLibCore.Dae.Schema
{
    [GeneratedCode("xsd", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.collada.org/2005/11/COLLADASchema")]
    public class morphTargets
    {

        private InputLocal[] inputField;

        private extra[] extraField;

        [XmlElement("input")]
        public InputLocal[] input
        {
            get => inputField;
            set => inputField = value;
        }

        [XmlElement("extra")]
        public extra[] extra
        {
            get => extraField;
            set => extraField = value;
        }
    }
}
