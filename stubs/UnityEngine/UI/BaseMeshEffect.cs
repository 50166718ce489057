// Stand-in for Unity's mesh effects (UnityEngine.UI): BaseMeshEffect with ModifyMesh, and VertexHelper holding a
// triangle stream of UIVertex. Nothing is drawn, so no Graphic rebuilds its mesh through them.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<UIVertex> stream = new List<UIVertex>();

        public void Clear() => stream.Clear();
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            stream.AddRange(this.stream);
        }
        public void AddUIVertexTriangleStream(List<UIVertex> verts) => stream.AddRange(verts);
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
