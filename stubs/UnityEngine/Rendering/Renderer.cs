// Stand-in for Unity's Renderer, MeshRenderer and LineRenderer (UnityEngine) and ShadowCastingMode (UnityEngine.Rendering):
// material slots and line data as plain state.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1 }

    /// <summary>
    /// This stub has only one material slot; Unity's sharedMaterials and materials arrays for
    /// several slots are not modelled.
    /// </summary>
    public class Renderer : Component
    {
        bool _enabled = true;
        Material _shared;
        Material _instance;
        MaterialPropertyBlock _block;

        public bool enabled { get => _enabled; set => _enabled = value; }
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material sharedMaterial { get => _shared; set => _shared = value; }

        // First access makes and keeps a per-renderer copy "<name> (Instance)" and makes it the shared one.
        public Material material
        {
            get
            {
                if (_instance == null || !ReferenceEquals(_instance, _shared))
                {
                    Material copy = _shared != null ? new Material(_shared) : new Material(Shader.Find("Standard")) { name = "Default-Material" };
                    copy.name = copy.name + " (Instance)";
                    _instance = copy;
                    _shared = copy;
                }
                return _instance;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { _block = null; return; }
            _block ??= new MaterialPropertyBlock();
            _block.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null) return;
            if (_block != null) dest.CopyFrom(_block); else dest.Clear();
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = { Vector3.zero, Vector3.forward };

        public float startWidth = 1f;
        public float endWidth = 1f;
        public float widthMultiplier = 1f;
        public int numCapVertices;
        public int numCornerVertices;
        public bool useWorldSpace = true;
        public LineAlignment alignment = LineAlignment.View;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length) throw new ArgumentOutOfRangeException(nameof(index));
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _positions.Length) throw new ArgumentOutOfRangeException(nameof(index));
            return _positions[index];
        }

        // Copies the first positionCount entries (fewer if the array is shorter).
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        }
    }
}
