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
    [XmlRoot("profile_CG", Namespace = "http://www.collada.org/2005/11/COLLADASchema", IsNullable = false)]
    public class effectFx_profile_abstractProfile_CG
    {

        private asset assetField;

        private object[] itemsField;

        private object[] items1Field;

        private effectFx_profile_abstractProfile_CGTechnique[] techniqueField;

        private extra[] extraField;

        private string idField;

        private string platformField;

        public effectFx_profile_abstractProfile_CG()
        {
            platformField = "PC";
        }

        public asset asset
        {
            get => assetField;
            set => assetField = value;
        }

        [XmlElement("code", typeof(fx_code_profile))]
        [XmlElement("include", typeof(fx_include_common))]
        public object[] Items
        {
            get => itemsField;
            set => itemsField = value;
        }

        [XmlElement("image", typeof(image))]
        [XmlElement("newparam", typeof(cg_newparam))]
        public object[] Items1
        {
            get => items1Field;
            set => items1Field = value;
        }

        [XmlElement("technique")]
        public effectFx_profile_abstractProfile_CGTechnique[] technique
        {
            get => techniqueField;
            set => techniqueField = value;
        }

        [XmlElement("extra")]
        public extra[] extra
        {
            get => extraField;
            set => extraField = value;
        }

        [XmlAttribute(DataType = "ID")]
        public string id
        {
            get => idField;
            set => idField = value;
        }

        [XmlAttribute(DataType = "NCName")]
        [DefaultValue("PC")]
        public string platform
        {
            get => platformField;
            set => platformField = value;
        }
    }

    [GeneratedCode("xsd", "4.8.4084.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.collada.org/2005/11/COLLADASchema")]
    public class effectFx_profile_abstractProfile_CGTechnique
    {

        private asset assetField;

        private fx_annotate_common[] annotateField;

        private object[] itemsField;

        private object[] items1Field;

        private effectFx_profile_abstractProfile_CGTechniquePass[] passField;

        private extra[] extraField;

        private string idField;

        private string sidField;

        public asset asset
        {
            get => assetField;
            set => assetField = value;
        }

        [XmlElement("annotate")]
        public fx_annotate_common[] annotate
        {
            get => annotateField;
            set => annotateField = value;
        }

        [XmlElement("code", typeof(fx_code_profile))]
        [XmlElement("include", typeof(fx_include_common))]
        public object[] Items
        {
            get => itemsField;
            set => itemsField = value;
        }

        [XmlElement("image", typeof(image))]
        [XmlElement("newparam", typeof(cg_newparam))]
        [XmlElement("setparam", typeof(cg_setparam))]
        public object[] Items1
        {
            get => items1Field;
            set => items1Field = value;
        }

        [XmlElement("pass")]
        public effectFx_profile_abstractProfile_CGTechniquePass[] pass
        {
            get => passField;
            set => passField = value;
        }

        [XmlElement("extra")]
        public extra[] extra
        {
            get => extraField;
            set => extraField = value;
        }

        [XmlAttribute(DataType = "ID")]
        public string id
        {
            get => idField;
            set => idField = value;
        }

        [XmlAttribute(DataType = "NCName")]
        public string sid
        {
            get => sidField;
            set => sidField = value;
        }
    }
}
