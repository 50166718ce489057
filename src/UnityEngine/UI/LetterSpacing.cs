/*
 * Changes the letter spacing of a UI Text by moving each glyph's quad sideways within the mesh.
 * ModifyMesh flattens the mesh into a triangle stream of six vertices per glyph, shifts them, and
 * rebuilds the mesh. The shift grows with each character's index in its line. It is offset by the
 * line's length times the alignment factor, so centred and right-aligned lines stay anchored.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Effects/Letter Spacing", 14)]
    public class LetterSpacing : BaseMeshEffect
    {
        [SerializeField] private float m_spacing = 0.0f;

        protected LetterSpacing()
        { }

        public float spacing
        {
            get { return m_spacing; }
            // Marks the vertices dirty only on a real change, which makes the graphic rebuild and
            // call ModifyMesh again.
            set
            {
                if (m_spacing == value)
                    return;
                m_spacing = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            List<UIVertex> verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            ModifyVertices(verts);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }

        public void ModifyVertices(List<UIVertex> verts)
        {
            if (!IsActive())
                return;

            Text text = GetComponent<Text>();
            if (text == null)
            {
                Debug.LogWarning("LetterSpacing: Missing Text component");
                return;
            }

            string[] lines = text.text.Split('\n');
            // Spacing is in hundredths of the font size: spacing 10 at font size 40 gives 4 units
            // per letter.
            float pixels = spacing * text.fontSize / 100f;

            UIVertex vertex;
            Vector3 offset;
            float alignment = 0;
            int letter = 0;

            switch (text.alignment)
            {
            case TextAnchor.LowerLeft:
            case TextAnchor.MiddleLeft:
            case TextAnchor.UpperLeft:
                alignment = 0f;
                break;
            case TextAnchor.LowerCenter:
            case TextAnchor.MiddleCenter:
            case TextAnchor.UpperCenter:
                alignment = 0.5f;
                break;
            case TextAnchor.LowerRight:
            case TextAnchor.MiddleRight:
            case TextAnchor.UpperRight:
                alignment = 1f;
                break;
            }

            for (int l = 0; l < lines.Length; l++)
            {
                string line = lines[l];
                // For a centred line of 5 characters with pixels = 4, lineOffset is 4 * 4 * 0.5 =
                // 8. The letters then move by -8, -4, 0, 4 and 8, spreading evenly around the
                // centre.
                float lineOffset = ((line.Length - 1) * pixels * alignment);
                for (int i = 0; i < line.Length; i++)
		{
                    int index0 = ((letter * 6) + 0);
                    int index1 = ((letter * 6) + 1);
                    int index2 = ((letter * 6) + 2);
                    int index3 = ((letter * 6) + 3);
                    int index4 = ((letter * 6) + 4);
                    int index5 = ((letter * 6) + 5);

                    // Stops at the first character whose six vertices are beyond the stream; any
                    // characters after it stay where they are.
                    if (index5 > verts.Count - 1)
                        return;

                    UIVertex vert0 = verts[index0];
                    UIVertex vert1 = verts[index1];
                    UIVertex vert2 = verts[index2];
                    UIVertex vert3 = verts[index3];
                    UIVertex vert4 = verts[index4];
                    UIVertex vert5 = verts[index5];

                    offset = Vector3.right * (pixels * i  - lineOffset);

                    vert0.position += offset;
                    vert1.position += offset;
                    vert2.position += offset;
                    vert3.position += offset;
                    vert4.position += offset;
                    vert5.position += offset;

                    verts[index0] = vert0;
                    verts[index1] = vert1;
                    verts[index2] = vert2;
                    verts[index3] = vert3;
                    verts[index4] = vert4;
                    verts[index5] = vert5;

                    letter++;
                }
                // Advances one more six-vertex slot per line, so the count treats each line break
                // as taking a glyph quad.
                letter++;
            }
        }
    }
}
