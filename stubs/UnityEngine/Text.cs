// Stand-in for UnityEngine (Unity 4.6 API): Font and TextGenerator. The generator lays glyphs out as fixed-width quads
// (half the font size wide, one line high), one quad per character plus one at the end, as Unity's does.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public sealed class Font : Object
    {
        public delegate void FontTextureRebuildCallback();

        Material fontMaterial;

        public Font()
        {
        }

        public FontTextureRebuildCallback textureRebuildCallback { get; set; }

        /// <summary>Never null: a plain material is made on first use.</summary>
        public Material material
        {
            get
            {
                if (fontMaterial == null)
                    fontMaterial = new Material(Shader.Find("Font"));
                return fontMaterial;
            }
            set { fontMaterial = value; }
        }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool resizeTextForBestFit;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
    }

    public sealed class TextGenerator
    {
        static readonly Regex richTextTag = new Regex(@"\G</?(b|i|color|size|material|quad)(=[^>]*)?>");

        readonly List<UIVertex> vertices = new List<UIVertex>();
        readonly List<UILineInfo> lineInfos = new List<UILineInfo>();

        public IList<UIVertex> verts
        {
            get { return vertices; }
        }

        public IList<UILineInfo> lines
        {
            get { return lineInfos; }
        }

        public int lineCount
        {
            get { return lineInfos.Count; }
        }

        /// <summary>The characters of the last text, plus one for the end of the text.</summary>
        public int characterCount { get; private set; }

        void Clear()
        {
            vertices.Clear();
            lineInfos.Clear();
            characterCount = 0;
        }

        /// <summary>
        /// Lays the text out in the settings' extents: each character a quad half the font size wide (zero wide for a
        /// space, a line break or a rich text tag, though a space still advances), lines broken at '\n' and, when
        /// wrapping, where the next glyph would cross the right edge; lines aligned by the anchor.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            Clear();
            str = str ?? "";
            int count = str.Length;
            float size = settings.fontSize > 0 ? settings.fontSize : 14f;
            float advance = size * 0.5f;
            float lineHeight = size * (settings.lineSpacing != 0f ? settings.lineSpacing : 1f);
            Vector2 extents = settings.generationExtents;
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && extents.x > 0f;

            int[] lineOf = new int[count + 1];
            float[] xOf = new float[count + 1];
            float[] widthOf = new float[count + 1];
            List<float> lineWidths = new List<float>();
            lineInfos.Add(new UILineInfo { startCharIdx = 0, height = (int) lineHeight });
            float x = 0f;
            int tagEnd = 0;
            for (int i = 0; i < count; i++)
            {
                char c = str[i];
                if (i >= tagEnd && settings.richText && c == '<')
                {
                    Match tag = richTextTag.Match(str, i);
                    if (tag.Success)
                        tagEnd = i + tag.Length;
                }
                float width = i < tagEnd || c == '\n' || char.IsWhiteSpace(c) ? 0f : advance;
                if (wrap && width > 0f && x > 0f && x + width > extents.x)
                {
                    lineWidths.Add(x);
                    lineInfos.Add(new UILineInfo { startCharIdx = i, height = (int) lineHeight });
                    x = 0f;
                }
                lineOf[i] = lineInfos.Count - 1;
                xOf[i] = x;
                widthOf[i] = width;
                if (i >= tagEnd && c != '\n')
                    x += char.IsWhiteSpace(c) ? advance : width;
                if (c == '\n')
                {
                    lineWidths.Add(x);
                    lineInfos.Add(new UILineInfo { startCharIdx = i + 1, height = (int) lineHeight });
                    x = 0f;
                }
            }
            lineOf[count] = lineInfos.Count - 1;
            xOf[count] = x;
            lineWidths.Add(x);

            // The box is extents in size, placed so that the pivot sits at the origin.
            float left = -settings.pivot.x * extents.x;
            float bottom = -settings.pivot.y * extents.y;
            int anchor = (int) settings.textAnchor;
            float textHeight = lineInfos.Count * lineHeight;
            float top = anchor / 3 == 0 ? bottom + extents.y
                : anchor / 3 == 1 ? bottom + (extents.y + textHeight) * 0.5f
                : bottom + textHeight;
            Color32 color = settings.color;
            for (int i = 0; i <= count; i++)
            {
                float lineWidth = lineWidths[lineOf[i]];
                float lineLeft = anchor % 3 == 0 ? left : anchor % 3 == 1 ? left + (extents.x - lineWidth) * 0.5f : left + extents.x - lineWidth;
                float x0 = lineLeft + xOf[i];
                float x1 = x0 + widthOf[i];
                float y0 = top - lineOf[i] * lineHeight;
                float y1 = y0 - size;
                vertices.Add(new UIVertex { position = new Vector3(x0, y0, 0f), color = color });
                vertices.Add(new UIVertex { position = new Vector3(x1, y0, 0f), color = color });
                vertices.Add(new UIVertex { position = new Vector3(x1, y1, 0f), color = color });
                vertices.Add(new UIVertex { position = new Vector3(x0, y1, 0f), color = color });
            }
            characterCount = count + 1;
            return true;
        }
    }
}
