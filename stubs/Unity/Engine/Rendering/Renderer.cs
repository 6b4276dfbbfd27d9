// Stand-in for Unity's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, LineRenderer, SpriteRenderer): materials and settings kept, bounds from the mesh and transform, nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineAlignment { View = 0 }
    public enum SkinQuality { }

    public class Renderer : Component
    {
        Material[] m_Materials = Array.Empty<Material>();
        readonly HashSet<Material> owned = new();
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public uint renderingLayerMask { get; set; } = 1;
        public int sortingOrder { get; set; }

        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>(); }
        public Material material
        {
            get { if (m_Materials.Length == 0) return null; Own(0); return m_Materials[0]; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set => sharedMaterials = value;
        }
        void Own(int i)
        {
            var m = m_Materials[i];
            if (m == null || owned.Contains(m)) return;
            m_Materials[i] = new Material(m) { name = m.name + " (Instance)" };
            owned.Add(m_Materials[i]);
        }
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values.Clear();
            if (block != null) foreach (var kv in block.values) properties.values[kv.Key] = kv.Value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? null : new MaterialPropertyBlock();
            if (properties != null) foreach (var kv in properties.values) block.values[kv.Key] = kv.Value;
        }

        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
        /// <summary>
        /// The setter ignores its value on a plain Renderer in this stub, whereas Unity uses the
        /// assigned local bounds in place of the mesh bounds.
        /// </summary>
        public virtual Bounds localBounds { get => BoundsMesh != null ? BoundsMesh.bounds : default; set { } }
        public Bounds bounds
        {
            get
            {
                var lb = localBounds;
                var m = transform.localToWorldMatrix;
                var c = m.MultiplyPoint3x4(lb.center);
                var e = lb.extents;
                var w = new Vector3(
                    Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                    Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                    Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
                return new Bounds(c, w * 2f);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new();
        Bounds? m_Local;
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public Transform rootBone { get; set; }
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public bool skinnedMotionVectors { get; set; } = true;
        internal override Mesh BoundsMesh => sharedMesh;
        public override Bounds localBounds { get => m_Local ?? base.localBounds; set => m_Local = value; }
        /// <summary>
        /// BakeMesh copies the shared mesh as it is, with no skinning by the bones and no blend
        /// shape weights applied, unlike Unity, which bakes the current deformed pose.
        /// </summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) mesh.CopyFrom(sharedMesh); }
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public sealed class TerrainData : Object { }

    public sealed class MeshFilter : Component { public Mesh sharedMesh { get; set; } }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public Vector3 GetPosition(int index) => points[index];
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public bool useWorldSpace { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
