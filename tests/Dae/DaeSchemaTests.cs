/*
 * Parses a small COLLADA 1.4.1 document and deserializes its profile_CG effect and a skin's joints
 * element with XmlSerializer into the TriLib schema classes. It checks the values read, including
 * choice items and enum attributes, then serializes each object back. The result must match its
 * source element once namespace declarations are stripped from both sides.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using TriLibCore.Dae.Schema;
using Xunit;

namespace DORVILIN.Tests.Dae
{
    public class DaeSchemaTests
    {
        /// <summary>
        /// Every element lives in this namespace; it is used to find the elements and as the
        /// default namespace when writing back.
        /// </summary>
        const string Ns = "http://www.collada.org/2005/11/COLLADASchema";

        /// <summary>
        /// The document covers an include, pass states given as value attributes, a shader with one
        /// param bind and one float bind, and joints with two inputs.
        /// </summary>
        const string Document =
            "<COLLADA xmlns='" + Ns + "' version='1.4.1'>" +
            "<library_effects><effect id='fx'><profile_CG>" +
            "<include sid='inc' url='skin.cg'/>" +
            "<technique sid='main'><pass sid='p0'>" +
            "<shade_model value='FLAT'/>" +
            "<stencil_func><func value='LESS'/><ref value='3'/><mask value='127'/></stencil_func>" +
            "<shader stage='VERTEX'><compiler_target>arbvp1</compiler_target><name source='inc'>vsMain</name>" +
            "<bind symbol='worldViewProj'><param ref='wvp'/></bind>" +
            "<bind symbol='scale'><float>0.5</float></bind></shader>" +
            "</pass></technique></profile_CG></effect></library_effects>" +
            "<library_controllers><controller id='ctl'><skin source='#mesh'><joints>" +
            "<input semantic='JOINT' source='#joints'/><input semantic='INV_BIND_MATRIX' source='#ibm'/>" +
            "</joints></skin></controller></library_controllers></COLLADA>";

        [Fact]
        public void ColladaEffectAndSkinJointsReadAndWriteBack()
        {
            var doc = XDocument.Parse(Document);
            var cgElement = doc.Descendants(XName.Get("profile_CG", Ns)).Single();
            var jointsElement = doc.Descendants(XName.Get("joints", Ns)).Single();
            var cgSerializer = new XmlSerializer(typeof(effectFx_profile_abstractProfile_CG));
            // The root override gives the serializer the element name "joints" in Ns, the element
            // that the joints reader starts on.
            var jointsSerializer = new XmlSerializer(typeof(skinJoints), new XmlRootAttribute("joints") { Namespace = Ns });

            // CreateReader exposes only that element's subtree to the serializer.
            var cg = (effectFx_profile_abstractProfile_CG)cgSerializer.Deserialize(cgElement.CreateReader());
            var joints = (skinJoints)jointsSerializer.Deserialize(jointsElement.CreateReader());

            Assert.Equal("skin.cg", ((fx_include_common)cg.Items.Single()).url);
            var pass = cg.technique.Single().pass.Single();
            Assert.Equal("p0", pass.sid);
            // pass.Items is a mixed list, so each state is picked out by its type.
            Assert.Equal(gl_shade_model_type.FLAT, pass.Items.OfType<effectFx_profile_abstractProfile_GLSLTechniquePassShade_model>().Single().value);
            var stencil = pass.Items.OfType<effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func>().Single();
            Assert.Equal(gl_func_type.LESS, stencil.func.value);
            Assert.Equal(3, stencil.@ref.value);
            Assert.Equal(127, stencil.mask.value);
            var shader = pass.Items.OfType<effectFx_profile_abstractProfile_CGTechniquePassShader>().Single();
            Assert.True(shader.stageSpecified);
            Assert.Equal(cg_pipeline_stage.VERTEX, shader.stage);
            Assert.Equal("vsMain", shader.name.Value);
            Assert.Equal("wvp", ((effectFx_profile_abstractProfile_CGTechniquePassShaderBindParam)shader.bind[0].Item).@ref);
            // ItemElementName records which choice element was read, here float, while Item holds
            // 0.5f as an object.
            Assert.Equal(ItemChoiceType6.@float, shader.bind[1].ItemElementName);
            Assert.Equal(0.5f, shader.bind[1].Item);
            Assert.Equal(new[] { "JOINT", "INV_BIND_MATRIX" }, joints.input.Select(i => i.semantic));
            Assert.Equal("#ibm", joints.input[1].source);

            // DeepEquals still compares element names with their namespaces, attributes and
            // values; only the xmlns attributes are removed by Bare.
            Assert.True(XNode.DeepEquals(Bare(cgElement), Bare(Write(cgSerializer, cg))));
            Assert.True(XNode.DeepEquals(Bare(jointsElement), Bare(Write(jointsSerializer, joints))));
        }

        static XElement Write(XmlSerializer serializer, object value)
        {
            var names = new XmlSerializerNamespaces();
            // Mapping the empty prefix to Ns writes the default namespace and keeps XmlSerializer
            // from adding its default xsi and xsd declarations.
            names.Add("", Ns);
            var text = new StringWriter();
            serializer.Serialize(text, value, names);
            return XElement.Parse(text.ToString());
        }

        static XElement Bare(XElement element)
        {
            // Works on a copy so the source element used by the caller stays unchanged.
            var copy = new XElement(element);
            copy.DescendantsAndSelf().Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            return copy;
        }
    }
}
