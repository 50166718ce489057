// Stand-in for TextMesh Pro's text components (TMPro): TMP_Text, TextMeshProUGUI and TMP_SubMeshUI hold text and
// settings; nothing is drawn. textInfo is counted from the text: rich-text tags are taken out (<br> is a line
// break, a <sprite> one character), lines break at line feeds and, with word wrapping on a rect of some width, where
// a character of half the font size no longer fits. Sizes are estimates from those counts and the font's line height.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, MidlineLeft, BottomLeft }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex tags = new Regex(
            @"</?(?:#[0-9a-f]{3,8}|(?:b|i|u|s|sup|sub|mark|color|size|font|sprite|link|alpha|voffset|cspace|mspace|indent|" +
            @"line-indent|line-height|align|style|nobr|noparse|pos|space|width|margin|rotate|gradient|material|page|" +
            @"smallcaps|lowercase|uppercase|allcaps|br)\b[^<>]*)>", RegexOptions.IgnoreCase);
        static TMP_FontAsset defaultFont;

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected float m_lineSpacingAdjustment;
        [SerializeField] protected float m_paragraphSpacing;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected int m_maxVisibleWords = 99999;
        TMP_TextInfo info;
        float infoWidth;

        public virtual string text { get => m_text; set { m_text = value ?? ""; info = null; } }
        public void SetText(string sourceText) => text = sourceText;

        public TMP_FontAsset font
        {
            get
            {
                if (m_fontAsset != null) return m_fontAsset;
                if (defaultFont == null) defaultFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
                return defaultFont;
            }
            set { m_fontAsset = value; info = null; }
        }
        public float fontSize { get => m_fontSize; set { m_fontSize = value; info = null; } }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public float fontScale => m_fontSize / font.faceInfo.pointSize;
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public bool enableWordWrapping { get => m_enableWordWrapping; set { m_enableWordWrapping = value; info = null; } }
        public Vector4 margin { get => m_margin; set { m_margin = value; info = null; } }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public float lineSpacingAdjustment { get => m_lineSpacingAdjustment; set => m_lineSpacingAdjustment = value; }
        public float paragraphSpacing { get => m_paragraphSpacing; set => m_paragraphSpacing = value; }
        /// <summary>
        /// maxVisibleCharacters and maxVisibleWords are only stored here, unlike TextMesh Pro: no
        /// character is hidden by them, and isVisible depends only on whether the character is
        /// whitespace.
        /// </summary>
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public int maxVisibleWords { get => m_maxVisibleWords; set => m_maxVisibleWords = value; }

        /// Counted again when the text or its settings changed, or the wrapping width did.
        public TMP_TextInfo textInfo => info != null && infoWidth == WrapWidth() ? info : ForceMeshUpdateInfo();

        public void ForceMeshUpdate() => ForceMeshUpdateInfo();
        /// The text as shown: rich-text tags taken out (what the host prints).
        public string GetParsedText()
        {
            var ti = textInfo;
            var chars = new char[ti.characterCount];
            for (int i = 0; i < chars.Length; i++) chars[i] = ti.characterInfo[i].character;
            return new string(chars);
        }
        /// <summary>
        /// Does nothing here, whereas TextMesh Pro pushes edited vertex data such as meshInfo
        /// colours to the drawn mesh; this class draws no mesh.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

        /// <summary>
        /// Every character counts as half the font size wide, where TextMesh Pro measures each
        /// glyph. Wrapping and renderedWidth rest on this estimate, so a font size of 36 on a
        /// 180-wide rect with no margins gives 10 columns.
        /// </summary>
        float CharWidth => m_fontSize * 0.5f;
        float LineHeight => font.faceInfo.lineHeight * fontScale + m_lineSpacing * 0.01f * m_fontSize;

        public float preferredHeight => textInfo.lineCount * LineHeight + m_margin.y + m_margin.w;

        public float renderedWidth
        {
            get
            {
                var ti = textInfo;
                int widest = 0;
                for (int l = 0; l < ti.lineCount; l++)
                {
                    var line = ti.lineInfo[l];
                    int last = line.lastCharacterIndex;
                    while (last >= line.firstCharacterIndex && char.IsWhiteSpace(ti.characterInfo[last].character)) last--;
                    widest = Mathf.Max(widest, last - line.firstCharacterIndex + 1);
                }
                return widest * CharWidth;
            }
        }

        float WrapWidth()
        {
            var rt = rectTransform;
            return m_enableWordWrapping && rt != null ? rt.rect.width - m_margin.x - m_margin.z : 0f;
        }

        TMP_TextInfo ForceMeshUpdateInfo()
        {
            string plain = tags.Replace(m_text, m => m.Value.StartsWith("<br", System.StringComparison.OrdinalIgnoreCase) ? "\n"
                : m.Value.StartsWith("<sprite", System.StringComparison.OrdinalIgnoreCase) ? "\uFFFC" : "");
            infoWidth = WrapWidth();
            int columns = infoWidth > 0f ? Mathf.Max(1, (int)(infoWidth / CharWidth)) : int.MaxValue;
            int n = plain.Length;
            var ti = new TMP_TextInfo { characterCount = n, characterInfo = new TMP_CharacterInfo[n] };
            var c = color;
            var color32 = new Color32((byte)(255f * c.r), (byte)(255f * c.g), (byte)(255f * c.b), (byte)(255f * c.a));

            // Line numbers: a line feed ends a line; a word that runs past the width moves whole to the next line
            // (a word longer than a line is cut).
            int line = 0, column = 0, wordStart = -1, visible = 0;
            for (int i = 0; i < n; i++)
            {
                char ch = plain[i];
                ref var ci = ref ti.characterInfo[i];
                ci.character = ch;
                ci.index = i;
                ci.color = color32;
                ci.isVisible = !char.IsWhiteSpace(ch);
                ci.vertexIndex = visible * 4;
                if (ci.isVisible) visible++;
                if (ch == '\n')
                {
                    ci.lineNumber = line++;
                    column = 0;
                    wordStart = -1;
                    continue;
                }
                if (char.IsWhiteSpace(ch))
                {
                    ci.lineNumber = line;
                    column++;
                    wordStart = -1;
                    continue;
                }
                if (wordStart < 0) wordStart = i;
                if (column >= columns)
                {
                    line++;
                    column = 0;
                    if (i - wordStart < columns)
                        for (int j = wordStart; j < i; j++, column++) ti.characterInfo[j].lineNumber = line;
                    else
                        wordStart = i;
                }
                ci.lineNumber = line;
                column++;
            }
            ti.lineCount = n == 0 ? 0 : line + 1;

            var lines = new TMP_LineInfo[Mathf.Max(1, ti.lineCount)];
            for (int l = 0; l < lines.Length; l++) lines[l].firstCharacterIndex = n;
            for (int i = 0; i < n; i++)
            {
                ref var li = ref lines[ti.characterInfo[i].lineNumber];
                li.firstCharacterIndex = Mathf.Min(li.firstCharacterIndex, i);
                li.lastCharacterIndex = i;
                li.characterCount++;
            }

            // Words: runs of letters and digits, with apostrophes inside them.
            var words = new List<TMP_WordInfo>();
            for (int i = 0; i < n; i++)
            {
                if (!char.IsLetterOrDigit(plain[i])) continue;
                int first = i;
                while (i + 1 < n && (char.IsLetterOrDigit(plain[i + 1])
                    || (plain[i + 1] == '\'' || plain[i + 1] == '\u2019') && i + 2 < n && char.IsLetterOrDigit(plain[i + 2])))
                    i++;
                words.Add(new TMP_WordInfo { firstCharacterIndex = first, lastCharacterIndex = i, characterCount = i - first + 1 });
                lines[ti.characterInfo[first].lineNumber].wordCount++;
            }
            ti.wordCount = words.Count;
            ti.wordInfo = words.ToArray();
            ti.lineInfo = lines;

            var colors = new Color32[visible * 4];
            for (int v = 0; v < colors.Length; v++) colors[v] = color32;
            ti.meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } };
            return info = ti;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_SubMeshUI : MaskableGraphic { }
}
