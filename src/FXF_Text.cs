/*
 * Renders a string as a Unity mesh. Property setters only raise one of two dirty flags, and
 * UpdateIfDirty, called from LateUpdate and from each measurement getter, rebuilds through
 * CommitPropChange. Recalculate lays the text out with a TextGenerator and keeps only quads of
 * nonzero width. It copies them into repeated vertex layers for a shadow and four outline offsets,
 * placed before the main glyphs in the arrays, and records text, padded-text and cursor bounds.
 * All sizes are worked in an internal pixel scale taken from FXF_FontMgr, and the transform's
 * local scale divides that scale back out. Color ranges become rich-text color tags inserted
 * before layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FXF_Text : MonoBehaviour {

    /// <summary>
    /// All-zero rect, returned as the cursor rect when cursor mode is off or the text is empty.
    /// </summary>
    private static readonly Rect RECT_ZERO;

    /// <summary>
    /// Length of one opening plus one closing color tag, used only to estimate the StringBuilder
    /// capacity per range.
    /// </summary>
    private static readonly int TAG_SUM_LENGHT = "<color=#ffffffff></color>".Length;

    /// <summary>
    /// Appended to the text in cursor mode, so the generator lays out a quad whose position marks
    /// the caret.
    /// </summary>
    private const char CURSOR_CHAR = '|';

    /// <summary>
    /// Serialized by Unity; the setters below write into it and only mark the text or mesh dirty,
    /// leaving the rebuild to UpdateIfDirty.
    /// </summary>
    [HideInInspector]
    public TextProperties _privateProperties;

    public Vector2 TextFieldSize
    {
        get { return _privateProperties.textFieldSize; }
        set
        {
            if (_privateProperties.textFieldSize != value){
                _privateProperties.textFieldSize = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public string Text
    {
        get { return _privateProperties.text; }
        set
        {
      
            // The !m_isInit clause lets the first assignment through even when it equals the
            // serialized value.
            if (_privateProperties.text != value || !m_isInit){
                _privateProperties.text = value;
                CommitPropChangeTextReset();
            }
        }
    }

    public Font Font
    {
        get { return _privateProperties.font; }
        set
        {
            if (_privateProperties.font != value)
            {
                _privateProperties.font = value;
                CommitPropChangeTextReset();
            }
        }
    }

    public int FontSize
    {
        get { return _privateProperties.fontSize; }
        set
        {
            if (_privateProperties.fontSize != value)
            {
                _privateProperties.fontSize = value;
                // Only the truncated scaled size matters for layout. With ratio 0.5 and factor 1,
                // changing 16 to 17 gives 8 both times, so the stored size changes but no rebuild
                // is queued.
                var newScaledFixedBitmapFontSize = GetScaledFontSize(_privateProperties.fontSize);

                if (m_internalFontSize != newScaledFixedBitmapFontSize)
                {
                    m_internalFontSize = newScaledFixedBitmapFontSize;
                    CommitPropChangeMeshReset();
                }
            }
        }
    }

    public float FontSizeScaleFactor
    {
        get { return _privateProperties.fontSizeScaleFactor; }
        set
        {
            if (_privateProperties.fontSizeScaleFactor != value)
            {
                _privateProperties.fontSizeScaleFactor = value;
                // Same gate as FontSize: only a change in the truncated scaled size queues a
                // rebuild.
                var newScaledFixedBitmapFontSize = GetScaledFontSize(_privateProperties.fontSize);

                if (m_internalFontSize != newScaledFixedBitmapFontSize)
                {
                    m_internalFontSize = newScaledFixedBitmapFontSize;
                    CommitPropChangeMeshReset();
                }
            }
        }
    }

    public HORIZONTAL_ALIGMENT_ENUM HorizontalAligment
    {
        get { return _privateProperties.horizontalAligment; }
        set
        {
            if (_privateProperties.horizontalAligment != value)
            {
                _privateProperties.horizontalAligment = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public VERTICAL_ALIGMENT_ENUM VerticalAligment
    {
        get { return _privateProperties.verticalAligment; }
        set
        {
            if (_privateProperties.verticalAligment != value)
            {
                _privateProperties.verticalAligment = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public TEXT_CLIP_METOD_ENUM ClipMetod
    {
        get { return _privateProperties.textClipMetod; }
        set
        {
            if (_privateProperties.textClipMetod != value)
            {
                _privateProperties.textClipMetod = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public TEXT_CLIP_BY_LIMIT_ENUM ClipLimit
    {
        get { return _privateProperties.textClipByLimit; }
        set
        {
            if (_privateProperties.textClipByLimit != value)
            {
                _privateProperties.textClipByLimit = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public float LineSpacing
    {
        get { return _privateProperties.lineSpacing; }
        set
        {
            if (_privateProperties.lineSpacing != value)
            {
                _privateProperties.lineSpacing = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public Color FontColorTop
    {
        get { return _privateProperties.fontColorTop; }
        set
        {
            if (_privateProperties.fontColorTop != value)
            {
                _privateProperties.fontColorTop = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public Color FontColorBottom
    {
        get { return _privateProperties.fontColorBottom; }
        set
        {
            if (_privateProperties.fontColorBottom != value)
            {
                _privateProperties.fontColorBottom = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    /// <summary>
    /// Write-only shortcut that sets the top and bottom colors to the same value.
    /// </summary>
    public Color FontColor
    {
        set
        {
            SetTopAndBottomColor(value, value);
        }
    }

    public bool EnableShadow
    {
        get { return _privateProperties.enableShadow; }
        set
        {
            if (_privateProperties.enableShadow != value)
            {
                _privateProperties.enableShadow = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public Color ShadowColor
    {
        get { return _privateProperties.shadowColor; }
        set
        {
            if (_privateProperties.shadowColor != value)
            {
                _privateProperties.shadowColor = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public Vector3 ShadowDistance
    {
        get { return _privateProperties.shadowDistance; }
        set
        {
            if (_privateProperties.shadowDistance != value)
            {
                _privateProperties.shadowDistance = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public bool EnableOutline
    {
        get { return _privateProperties.enableOutline; }
        set
        {
            if (_privateProperties.enableOutline != value)
            {
                _privateProperties.enableOutline = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public Color OutlineColor
    {
        get { return _privateProperties.outlineColor; }
        set
        {
            if (_privateProperties.outlineColor != value)
            {
                _privateProperties.outlineColor = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    public float OutLineWidth
    {
        get { return _privateProperties.outLineWidth; }
        set
        {
            if (_privateProperties.outLineWidth != value)
            {
                _privateProperties.outLineWidth = value;
                CommitPropChangeMeshReset();
            }
        }
    }

    /// <summary>
    /// Ranges accumulate until ClearColorRanges; each call adds one more range, even one that
    /// overlaps an existing range.
    /// </summary>
    public void SetColorRange(int in_startIndex, int in_lenght, Color in_topColor, Color in_colorButton){
        fxf_ColorRangeType tmpColorRange = new fxf_ColorRangeType(in_startIndex, in_lenght, in_topColor, in_colorButton);
        SetColorRange(tmpColorRange);
    }

    public void SetColorRange(fxf_ColorRangeType in_colorRange){
        m_colorRangeList.Add(in_colorRange);
        m_needRefreshMesh = true;
    }

    public void ClearColorRanges(){
        m_colorRangeList.Clear();
        m_needRefreshMesh = true;
    }
    
    /// <summary>
    /// Sets the same mesh flag that SetColorRange already set; the rebuild happens on the next
    /// LateUpdate or measurement call.
    /// </summary>
    public void AplayColorRanges(){
        CommitPropChangeMeshReset();
    }

    public bool ColorRangeIsEmpty(){
        return m_colorRangeList.Count == 0;
    }

    /// <summary>
    /// When in_isLocalScale is true, returns bounds in internal pixels. Otherwise the bounds are
    /// divided by the pixel-unit ratio into parent units: 216 by 108 pixels at ratio 108 give 2 by
    /// 1.
    /// </summary>
    public Vector2 GetTextDimension(bool in_isLocalScale = false)
    {
        UpdateIfDirty();
        if (in_isLocalScale)
            return m_currentTextDimension;
        
        Vector2 retDim = m_currentTextDimension;
        ScaleVector(ref retDim);
        return retDim;
    }

    public Vector2 GetTextDimensionWithSpace(bool in_isLocalScale = false)
    {
        UpdateIfDirty();
        if (in_isLocalScale)
            return m_currentTextDimensionWithSpace;

        Vector2 retDim = m_currentTextDimensionWithSpace;
        ScaleVector(ref retDim);
        return retDim;
    }

    /// <summary>
    /// The offset is the distance from the field's left and top edges to the text bounds, so the
    /// sum is the text's far corner measured from the field's top-left corner.
    /// </summary>
    public Vector2 GetTextDimensionFromTextFieldStart(bool in_isLocalScale)
    {
        UpdateIfDirty();
        Vector2 retDim = m_currentTextPossitionOffset + m_currentTextDimension;
        if (in_isLocalScale)
            return retDim;
        
        ScaleVector(ref retDim);
        return retDim;
    }

    public void SetCursorMode(bool in_enable){
        m_cursorModeEnable = in_enable;
        CommitPropChangeMeshReset();
    }

    /// <summary>
    /// Returns RECT_ZERO without updating when cursor mode is off. Otherwise each component is
    /// divided by the pixel-unit ratio, unless in_internalScale asks for raw generator coordinates.
    /// </summary>
    public Rect GetCursorRect(bool in_internalScale)
    {
        if (!m_cursorModeEnable)
            return RECT_ZERO;

        UpdateIfDirty();
          
        if (in_internalScale){
            return m_currentCursorRect;
        }else{
            float pixelUnitSize = SubsystemMgrBase<FXF_FontMgr>.instance.GetPixelUnitSize();
            //Рект освобождаем от внутреннего масштаба
            Rect retRect = new Rect(m_currentCursorRect.xMin / pixelUnitSize, m_currentCursorRect.yMin / pixelUnitSize,
                                    m_currentCursorRect.width / pixelUnitSize, m_currentCursorRect.height / pixelUnitSize);
            return retRect;
        }
    }

    private void ScaleVector(ref Vector2 in_vector){
        in_vector = in_vector / SubsystemMgrBase<FXF_FontMgr>.instance.GetPixelUnitSize(); 
    }

    /// <summary>
    /// Called by FXF_Font when the font texture is rebuilt; it rebuilds immediately rather than
    /// waiting for LateUpdate.
    /// </summary>
    public void OnNotifyWhatFontTextureWasRebuilt()
    {
        m_needRefreshMesh = true;
        UpdateIfDirty();
    }

    public void OnNotifyWhatPixelUnitSizeChange()
    {
        m_needRefreshMesh = true;
        UpdateIfDirty();
    }

    private void SetUnityFont(Font in_unityFontPtr)
    {
        //Только если указатель изменился, срабатывает на первоначальной инициализации из за правил unity
        if (in_unityFontPtr != _privateProperties.font)
            _privateProperties.font = in_unityFontPtr;
    }

    private void CommitPropChangeTextReset(){
        m_needResetAndReadText = true;
    }

    private void CommitPropChangeMeshReset(){
        m_needRefreshMesh = true;
    }


    private bool m_isVerticalAligmentByRealTextDimension;
	

    private bool m_cursorModeEnable;
    /// <summary>
    /// Tracks the enabled state so a repeated OnEnable from Unity does not rebuild twice.
    /// </summary>
    private bool m_isUsedByGraphics;

    /// <summary>
    /// Created in SelfInit and owned by this component; Recalculate clears and refills it.
    /// </summary>
    private Mesh m_textMesh;
    private MeshFilter m_meshFilter;
    private MeshRenderer m_meshRenderer;

    private List<fxf_ColorRangeType> m_colorRangeList = new List<fxf_ColorRangeType>();

    private Vector2 m_maxTextDimension;

    /// <summary>
    /// Distance in internal pixels from the field's left and top edges to the text bounds, set by
    /// Recalculate.
    /// </summary>
    private Vector2 m_currentTextPossitionOffset;

    private Vector2 m_currentTextDimension;
    /// <summary>
    /// Text bounds widened horizontally to the zero-width quads and vertically to the cursor quad.
    /// </summary>
    private Vector2 m_currentTextDimensionWithSpace;

    private Vector2 m_currentTextLinesDimension;

    /// <summary>
    /// Layout size after scaling by the pixel-unit ratio; each Recalculate recomputes it.
    /// </summary>
    private int m_internalFontSize;

    /// <summary>
    /// Set by SelfInit so the renderer, filter, mesh and registration are set up only once per
    /// instance.
    /// </summary>
    private bool m_isInit;
    //Метод пытается прочитать текст в текущим установленным параметрам
    private bool m_needResetAndReadText = true;

    //Метод читает уже сохранённый текст и меняет только отображение
    private bool m_needRefreshMesh = true;

    private Rect m_currentCursorRect = RECT_ZERO;

    /// <summary>
    /// Clears both dirty flags, then initializes lazily and rebuilds; whichever flag was set, the
    /// same full rebuild runs.
    /// </summary>
    private void CommitPropChange()
    {
        if (m_needResetAndReadText)
            m_needResetAndReadText = false;

        if (m_needRefreshMesh)
            m_needRefreshMesh = false;
       
        SelfInit();
        Recalculate();

        //Привязывае размерность к пикселям
        float pixelUnitSize = 1f / SubsystemMgrBase<FXF_FontMgr>.instance.GetPixelUnitSize();
        // Local scale is the inverse ratio: at 108 pixels per unit it is 1/108, so a glyph laid
        // out 108 internal pixels wide spans one parent unit.
        transform.localScale = new Vector3(pixelUnitSize , pixelUnitSize , 1f);
    }

    /// <summary>
    /// Builds once straight away, so the mesh exists before the first LateUpdate.
    /// </summary>
    void Awake()
    {
        SelfInit();
        m_needResetAndReadText = true;
        CommitPropChange();
    }

    void OnDestroy()
    {
       
        if (m_textMesh != null){
            m_textMesh.Clear();
        }
    }

    void OnEnable()
    {
        if (!m_isUsedByGraphics){
            m_isUsedByGraphics = true;
            CommitPropChange();
        }    
        else{
            Debug.LogWarning("FXF OnEnable m_isUsedByGraphics is not FALSE");
            Debug.LogWarning("FXF Maybe it was after recompilation time,  thats norm. (Unity send dbl OnEnable message after recompilation)");
        }

        // In the editor outside play mode, the text is flagged dirty again, so the next
        // UpdateIfDirty rebuilds it.
        bool isPlayMode = Application.isPlaying || !Application.isEditor;
        if (!isPlayMode)
        {
            RefreshMeshEditor();
        }
    }

    void OnDisable()
    {
        if (m_isUsedByGraphics){
            m_isUsedByGraphics = false;
        }
        else {
            Debug.LogWarning("OnDisable m_isUsedByGraphics is not TRUE");
        }
    }

    
    void LateUpdate()
    {
        UpdateIfDirty();
    }

    void UpdateIfDirty(){
        if (m_needRefreshMesh || m_needResetAndReadText)
            CommitPropChange();
    }

    /// <summary>
    /// Returns -1 before SelfInit has created the mesh; otherwise returns the vertex count
    /// including shadow and outline layers.
    /// </summary>
    public int GetVertexCount()
    {
        int nVertexCount = -1;

        if (m_textMesh != null)
        {
            nVertexCount = m_textMesh.vertexCount;
        }
        return nVertexCount;
    }

    public void RefreshMeshEditor()
    {
        CommitPropChangeTextReset();
    }

    /// <summary>
    /// Updates the cached scaled size without comparing the result; the mesh is marked dirty in
    /// every case.
    /// </summary>
    void OnViewportChangeSize()
    {
        var newScaledFixedBitmapFontSize = GetScaledFontSize(_privateProperties.fontSize);
        
        if (m_internalFontSize != newScaledFixedBitmapFontSize) {
            m_internalFontSize = newScaledFixedBitmapFontSize;
        }

        CommitPropChangeMeshReset();
    }

    /// <summary>
    /// SelfInit runs first so the properties object exists before it is compared.
    /// </summary>
    public void SetTopAndBottomColor(Color in_top, Color in_bottom)
    {
        SelfInit();
        if (_privateProperties.fontColorTop != in_top || _privateProperties.fontColorBottom != in_bottom)
        {
            _privateProperties.fontColorTop = in_top;
            _privateProperties.fontColorBottom = in_bottom;

            CommitPropChangeMeshReset();
        }
    }

    /// <summary>
    /// Lazily creates the properties and falls back to the built-in Arial font. It also makes sure
    /// a MeshRenderer and a MeshFilter exist, creates the mesh and registers with FXF_FontMgr, at
    /// most once per instance because of m_isInit.
    /// </summary>
    private void SelfInit()
    {
        if (m_isInit)
            return;

        m_isInit = true;
        
        if (_privateProperties == null)
        {
            _privateProperties = new TextProperties();
        }

        //Если шрифт не указан
        if (_privateProperties.font == null)
        {
            _privateProperties.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
        }

        m_meshRenderer = gameObject.GetComponent<MeshRenderer>();

        if (m_meshRenderer == null)
        {
            m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        m_meshFilter = gameObject.GetComponent<MeshFilter>();

        if (m_meshFilter == null)
        {
            m_meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        // Each component builds into a mesh of its own, so duplicated or reloaded objects never
        // share one.
        m_textMesh = new Mesh();
        m_textMesh.name = "FXF_Mesh";

        //subscribe to all notification what we need
        SubsystemMgrBase<FXF_FontMgr>.instance.RegisterText(this);
    }

    /// <summary>
    /// Blends the raw size toward size times ratio by fontSizeScaleFactor, then truncates: size 16,
    /// ratio 2 and factor 0.5 give Lerp(16, 32, 0.5) = 24. Factor 0 keeps 16 whatever the ratio,
    /// and Mathf.Lerp clamps factors outside 0 to 1.
    /// </summary>
    private int GetScaledFontSize(int in_UnscaleFontSize)
    {
        float pixelUnitSize = in_UnscaleFontSize * SubsystemMgrBase<FXF_FontMgr>.instance.GetPixelUnitSize();
        float lerpedFontSize = Mathf.Lerp(in_UnscaleFontSize, pixelUnitSize, _privateProperties.fontSizeScaleFactor);
        //Округляем обычным преобразованием, так меньше ошибок должно быть
        return (int)lerpedFontSize;
    }

    /*
    ScaleFontSize - компенсирует внутренний скейл который мы производим для уменьшения артефактов (дробной мозайки на шрифте). 
    */
    public void GetScaledFontShadowOffsetSize(out Vector3 out_shadowOffset, out float out_outlineWidth)
    {
        //масштабируем теневой офсет так что он бы для обычных размеров не изменялся, а при увеличении копировал
        float lerpedFontSize = Mathf.Lerp(1, SubsystemMgrBase<FXF_FontMgr>.instance.GetPixelUnitSize(), _privateProperties.fontSizeScaleFactor);
        // Same blend applied as a multiplier: ratio 2 and factor 1 double the shadow offset and
        // the outline width, while factor 0 keeps them as set.
        out_shadowOffset = ShadowDistance * lerpedFontSize;
        out_outlineWidth = OutLineWidth * lerpedFontSize;
    }

    /// <summary>
    /// Any vertical value other than middle and bottom maps to an upper anchor, and any horizontal
    /// value other than right and middle maps to a left anchor.
    /// </summary>
    private static TextAnchor ConvertAligmentToTextAnchor(HORIZONTAL_ALIGMENT_ENUM horizontalAligment, VERTICAL_ALIGMENT_ENUM verticalAligment)
    {
        TextAnchor textAnchor = TextAnchor.UpperLeft;
        switch (verticalAligment)
        {
            default:
                switch (horizontalAligment)
                {
                    case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT: textAnchor = TextAnchor.UpperRight; break;
                    case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID: textAnchor = TextAnchor.UpperCenter; break;
                    default: textAnchor = TextAnchor.UpperLeft; break;
                }
                break;
            case VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID:
                switch (horizontalAligment)
                {
                    case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT: textAnchor = TextAnchor.MiddleRight; break;
                    case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID: textAnchor = TextAnchor.MiddleCenter; break;
                    default: textAnchor = TextAnchor.MiddleLeft; break;
                }
                break;
            case VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM:
                switch (horizontalAligment)
                {
                    case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT: textAnchor = TextAnchor.LowerRight; break;
                    case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID: textAnchor = TextAnchor.LowerCenter; break;
                    default: textAnchor = TextAnchor.LowerLeft; break;
                }
                break;
        }
        return textAnchor;
    }

    /// <summary>
    /// Only the enum's default value overflows horizontally; every other clip mode wraps at the
    /// field width.
    /// </summary>
    private HorizontalWrapMode ConvertClipByLimitToHorizontalWrapMode(TEXT_CLIP_BY_LIMIT_ENUM in_textClipByLimit)
    {
        if (in_textClipByLimit == default(TEXT_CLIP_BY_LIMIT_ENUM))
            return HorizontalWrapMode.Overflow;

        //others
        return HorizontalWrapMode.Wrap;
    }

    /// <summary>
    /// Only multi-line clip truncates lines that fall below the field height.
    /// </summary>
    private VerticalWrapMode ConvertClipByLimitToVerticalWrapMode(TEXT_CLIP_BY_LIMIT_ENUM in_textClipByLimit)
    {
        //Multi line clip
        if (in_textClipByLimit == TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP)
            return VerticalWrapMode.Truncate;

        //others
        return VerticalWrapMode.Overflow;
    }

    /// <summary>
    /// Builds a rich-text copy with a color tag around each range, using only each range's top
    /// color. Each range becomes a start point and an end point. Ranges starting past the last
    /// character are dropped, and ends are clamped to the text length.
    /// </summary>
    private string GetTextWithHtmlTagsForColorRanges()
    {

        List<fxf_ColorRangePointType> pointList = new List<fxf_ColorRangePointType>(m_colorRangeList.Count * 2);
        // Index of the last character; for empty text this is -1, so any range starting at 0 or
        // later is dropped.
        int textLenght = _privateProperties.text.Length - 1;
        for (int i = 0; i < m_colorRangeList.Count; i++)
        {
            fxf_ColorRangeType currentColorRangeType = m_colorRangeList[i];
            if (currentColorRangeType.startCharIndex > textLenght)
                continue;

            // Exclusive end index: for text "Hello", start 2 and length 10 give 12, which is
            // clamped to 5, so characters 2 to 4 are colored.
            int localLenght = currentColorRangeType.startCharIndex + currentColorRangeType.lenght;
            if (localLenght > textLenght)
                localLenght = textLenght + 1;

            // A zero or negative length leaves the end at or before the start, and the range is
            // dropped.
            if (currentColorRangeType.startCharIndex >= localLenght)
                continue;


            //Добавляем точку начала области
            pointList.Add(new fxf_ColorRangePointType(currentColorRangeType.startCharIndex, currentColorRangeType.colorTop, false));
            //Добавляем точку конца области
            pointList.Add(new fxf_ColorRangePointType(localLenght, currentColorRangeType.colorTop, true));
        }

        // Sorts by index; at equal indices, end points come first, so a closing tag at 5 is
        // written before an opening tag at 5.
        pointList.Sort(delegate (fxf_ColorRangePointType in_A, fxf_ColorRangePointType in_B)
                    {
                        int cmp = in_A.charIndex.CompareTo(in_B.charIndex);
                        if (cmp != 0)
                            return cmp;
                        return in_B.isEndOfRegion.CompareTo(in_A.isEndOfRegion);
                    });

        int resultStringSize = (m_colorRangeList.Count * TAG_SUM_LENGHT) + _privateProperties.text.Length;
        StringBuilder resultStringBuilder = new StringBuilder(resultStringSize);
        int forwardOffset = 0;
        foreach (fxf_ColorRangePointType currentPoint in pointList)
        {
            // Copies the plain text between the previous point and this one, so inserting tags
            // never alters the characters.
            resultStringBuilder.Append(_privateProperties.text.Substring(forwardOffset, currentPoint.charIndex - forwardOffset));
            forwardOffset = currentPoint.charIndex;

            if (!currentPoint.isEndOfRegion)
            {
                resultStringBuilder.Append(ConvertColorToHtmlHexCode(currentPoint.color));
            }
            else
            {
                resultStringBuilder.Append("</color>");
            }
        }

        resultStringBuilder.Append(_privateProperties.text.Substring(forwardOffset, _privateProperties.text.Length - forwardOffset));

        return resultStringBuilder.ToString();
    }

    private static string ConvertColorToHtmlHexCode(Color in_color)
    {
        // Each channel is scaled to 0-255 and truncated, so 0.5 gives 127 and is written as 7F.
        string ret_string = string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>", (int)(255f * in_color.r), (int)(255f * in_color.g), (int)(255f * in_color.b), (int)(255f * in_color.a));
        return ret_string;
    }

    /// <summary>
    /// When no runtime generator exists outside edit mode, this returns early and the previous mesh
    /// and measurements stay, although CommitPropChange has already cleared the dirty flags.
    /// </summary>
    private void Recalculate()
    {
        bool isEditorMode = !Application.isPlaying && Application.isEditor;
        if (!MonoSingleton<TextGeneratorMono>.isInstantinated && !isEditorMode) {
            return;
        }

        // Empty text without a cursor clears the mesh and zeroes every measurement instead of
        // generating anything.
        if (string.IsNullOrEmpty(_privateProperties.text) && !m_cursorModeEnable){
            m_textMesh.Clear();
            m_currentTextPossitionOffset = Vector2.zero;
            m_currentTextDimension = m_currentTextDimensionWithSpace = Vector2.zero;
            m_currentCursorRect = RECT_ZERO;
            return;
        }

        m_internalFontSize = GetScaledFontSize(_privateProperties.fontSize);

        // The field is expressed in internal pixels to match the scaled font size, so 200 by 50 at
        // ratio 2 gives 400 by 100.
        Vector2 textFieldSizeScaled = _privateProperties.textFieldSize * SubsystemMgrBase<FXF_FontMgr>.instance.GetPixelUnitSize();

        TextGenerationSettings settings = new TextGenerationSettings();
        settings.textAnchor = ConvertAligmentToTextAnchor(_privateProperties.horizontalAligment, _privateProperties.verticalAligment);
        // Only the top color feeds the generator; its vertex colors, including those from color
        // tags, are what the main layer copies.
        settings.color = _privateProperties.fontColorTop;
        settings.generationExtents = textFieldSizeScaled;
        settings.generateOutOfBounds = false;
        settings.horizontalOverflow = ConvertClipByLimitToHorizontalWrapMode(_privateProperties.textClipByLimit);
        settings.verticalOverflow = ConvertClipByLimitToVerticalWrapMode(_privateProperties.textClipByLimit);
        settings.resizeTextForBestFit = false;
        settings.pivot = new Vector2(0.5f, 0.5f);
        settings.richText = true;
        settings.font = _privateProperties.font;
        settings.fontSize = m_internalFontSize;
        settings.fontStyle = FontStyle.Bold;
        settings.lineSpacing = (_privateProperties.lineSpacing != 0) ? _privateProperties.lineSpacing : 1.0f;
       
        
        string text = _privateProperties.text;

        if (m_colorRangeList.Count > 0){
            text = GetTextWithHtmlTagsForColorRanges();
        }

        // Edit mode gets a fresh generator; otherwise the shared singleton generator is used and
        // is released by ResetTextGenerator at the end.
        TextGenerator offlineModeGenerator = GetTextGenerator(isEditorMode);

        //Плюс символ курсора | 
        if (m_cursorModeEnable){
            Populate(text + FXF_Text.CURSOR_CHAR, settings, offlineModeGenerator, isEditorMode);
        }else{
            Populate(text, settings, offlineModeGenerator, isEditorMode);
        }

        //Если у нас однострочный клиггинг и больше чем одна строка, то мы режем текс заново до первого переноса на новую строку
        if ((_privateProperties.textClipByLimit == TEXT_CLIP_BY_LIMIT_ENUM.ONE_LINE_CLIP) && (offlineModeGenerator.lineCount > 1)){
            // If one-line clip still wrapped, the text is cut one character before the second
            // line's start and laid out again: a second line starting at 12 keeps characters 0 to
            // 10. If that index is 0 or less, the first layout stays.
            UILineInfo li = offlineModeGenerator.lines[1];
            //минус 1 так как один символ нам нельзя
            int validStartIndexToPopulate = li.startCharIdx - 1;
            if (validStartIndexToPopulate > 0 ){
                text = text.Substring(0, validStartIndexToPopulate);
                //воторое Populate для обрезанного текста
                Populate(m_cursorModeEnable ? text + FXF_Text.CURSOR_CHAR : text, settings, offlineModeGenerator, isEditorMode);
            }
        }

        // The loops below treat each group of four vertices as one quad, taking vertex 0 as left
        // and top, vertex 1 as right and vertex 3 as bottom.
        var verts = offlineModeGenerator.verts;
        int m_visibleCharacterCount = 0;
        int m_searchCursorCharacterVertextIndex = 0;
        //Чарактерсы мы сделаем просто массивом
        var m_verticesCharacterStartIndex = new List<int>(offlineModeGenerator.characterCount - 1);
       

        // Extremes of the visible glyph quads; the next pair tracks zero-width quads and is later
        // widened to include the glyphs.
        float allChracterLeftPositionMin = float.MaxValue;
        float allChracterRightPositionMax = float.MinValue;

        float allTextLeftPositionMin = float.MaxValue;
        float allTextRightPositionMax = float.MinValue;

        //Скипаем последний вертекс если не отрисовывается каретка
        int maxCharacterVertexIndex = ((verts.Count / 4) - 1) * 4;

        //FILL PERSON VERT ARRAYS (X - COMPENSATION)
        //Обходим все вертексы, находим их старт позиции и размерности, тут важно посмотреть на то, что у нас
        //квадраты генерить может стартоваться и кончаться в 3-х районах, первый рект может иметь ширину

        //поэтому по умному нам надо пробежаться положить в список индексы всех вертексов, у которых ширина не равна 0
        //потом надо отскейлить связанные с вертексами буфера
        for (int i = 0; i < maxCharacterVertexIndex; i += 4){
            //вот наш вертекс старт X
            float thisVertxsStartX = verts[i].position.x;

            //вот наш вертекс правый X
            float thisVertsEndX = verts[i + 1].position.x;

            //разница ширин по X
            float extentVertsX = thisVertsEndX - thisVertxsStartX;
            //Если у квада не пустая ширина, то мы сохраняем его в списке, иначе пропускаем
            if (extentVertsX > float.Epsilon){
                // Only quads wider than float.Epsilon become mesh characters, and their start
                // indices drive the copy below. Quads at 0, 4 and 8 with widths 6, 0 and 5 keep
                // indices 0 and 8, giving a count of 2.
                m_verticesCharacterStartIndex.Add(i);
                m_visibleCharacterCount++;

                //проверка чтобы найти верхний левый угол символов
                if (thisVertxsStartX < allChracterLeftPositionMin)
                {
                    allChracterLeftPositionMin = thisVertxsStartX;
                }

                //проверка чтобы найти верхний правый угол символов
                if (thisVertsEndX > allChracterRightPositionMax)
                {
                    allChracterRightPositionMax = thisVertsEndX;
                }
            }else{
                //проверка чтобы найти верхний левый угол всего текста по X
                if (thisVertxsStartX < allTextLeftPositionMin)
                {
                    allTextLeftPositionMin = thisVertxsStartX;
                }

                //проверка чтобы найти верхний правый угол всего текста по X
                if (thisVertsEndX > allTextRightPositionMax)
                {
                    allTextRightPositionMax = thisVertsEndX;
                }
            }
        }

        // Merges the glyph extremes into the whole-text extremes, which stay at float.MaxValue and
        // float.MinValue only when no quad was scanned.
        if (allChracterLeftPositionMin < allTextLeftPositionMin)
        {
            allTextLeftPositionMin = allChracterLeftPositionMin;
        }


        if (allChracterRightPositionMax > allTextRightPositionMax)
        {
            allTextRightPositionMax = allChracterRightPositionMax;
        }

        //Находим вериекс каретки
        if (m_cursorModeEnable && (m_verticesCharacterStartIndex.Count > 0)){
           
            // In cursor mode the last visible quad is the appended cursor character; it is removed
            // from the glyph list and kept only as the cursor position.
            m_searchCursorCharacterVertextIndex = m_verticesCharacterStartIndex[m_verticesCharacterStartIndex.Count - 1];
            m_verticesCharacterStartIndex.RemoveAt(m_verticesCharacterStartIndex.Count - 1);
            m_visibleCharacterCount--;
        }

        // Layer count: 1 main layer, plus 1 for the shadow and 4 for the outline directions, so
        // shadow plus outline gives 6 layers.
        int subMeshCount = 1;
        if (_privateProperties.enableShadow)
            subMeshCount++;
        if (_privateProperties.enableOutline)
            subMeshCount += 4;
        

        // Example with 3 visible characters and 6 layers: 18 quads, 12 vertices per layer, 72
        // vertices and 108 triangle indices.
        int indicesCharacterLenthg	= subMeshCount * m_visibleCharacterCount;
        int metchaVerticesCharSum	= m_visibleCharacterCount * 4;
        int verticleLengthh			= metchaVerticesCharSum * subMeshCount;
        int metricIndicesLenght		= indicesCharacterLenthg * 6;

        // The main glyphs fill the last layer, starting at 12 * 5 = 60 in that example, so the
        // shadow and outline layers come first in the index buffer.
        int copyOffset				= metchaVerticesCharSum * (subMeshCount - 1);

        Vector3[] newVect = new Vector3[verticleLengthh];
        Vector2[] newUv = new Vector2[verticleLengthh];
        Color[] newColors = new Color[verticleLengthh];
        int[] newTri = new int[metricIndicesLenght];


        // Copies the position, first UV and color of each kept quad into the main layer.
        for (int i = 0, copyOffsetMet = copyOffset; i < m_verticesCharacterStartIndex.Count; i++)
        {
            int indexStartIndex = m_verticesCharacterStartIndex[i];
            for (int j = 0; j < 4; j++)
            {
                int indexIndex = indexStartIndex + j;

                newVect[copyOffsetMet] = verts[indexIndex].position;
                newUv[copyOffsetMet] = verts[indexIndex].uv0;

                newColors[copyOffsetMet] = verts[indexIndex].color;
                copyOffsetMet++;
            }
        }
        
        float shadowOffsetSize = _privateProperties.outLineWidth;

        Vector3 shadowOffset = ShadowDistance;

        GetScaledFontShadowOffsetSize(out shadowOffset, out shadowOffsetSize);

        // The shadow layer fills the first metchaVerticesCharSum vertices: each is the matching
        // main vertex moved by the scaled shadow offset and given the shadow color.
        if (_privateProperties.enableShadow){
            int metchaShadowSum = metchaVerticesCharSum;
            int copyMetchaShadowSum = copyOffset;
            for (int i = 0; i < metchaShadowSum; i++, copyMetchaShadowSum++)
            {
                newColors[i] = _privateProperties.shadowColor;

                newVect[i] = newVect[copyMetchaShadowSum] + shadowOffset;
            }
        }

        if (_privateProperties.enableOutline){
            // Outline layers follow the shadow layer if there is one, one per direction (up,
            // right, down, left), each shifted by the scaled outline width and given the outline
            // color.
            int baseOutlineShift = (_privateProperties.enableShadow) ? metchaVerticesCharSum : 0;
            for (int i = 0; i < 4; i++)
            {
                Vector3 outLineOffset = Vector3.zero;

                switch (i)
                {
                    case 0: outLineOffset = shadowOffsetSize * Vector3.up; break;
                    case 1: outLineOffset = shadowOffsetSize * Vector3.right; break;
                    case 2: outLineOffset = shadowOffsetSize * Vector3.down; break;
                    case 3: outLineOffset = shadowOffsetSize * Vector3.left; break;
                }

                int suMetchaOutline = baseOutlineShift + metchaVerticesCharSum;
                for (int j = baseOutlineShift, copyMetchaOutline = copyOffset; j < suMetchaOutline; j++, copyMetchaOutline++)
                {
                    newColors[j] = _privateProperties.outlineColor;
                    newVect[j] = newVect[copyMetchaOutline] + outLineOffset;
                }

                baseOutlineShift += metchaVerticesCharSum;
            }
        }

        

        // Every layer before the main one receives the main layer's UVs, so the shadow and outline
        // sample the same glyphs.
        int uvCopyOffset = 0;
        //Фиксим UV и цвет для обводок
        for (int i = 0; i < subMeshCount - 1; i++)
        {
            System.Array.Copy(newUv, copyOffset, newUv, uvCopyOffset, metchaVerticesCharSum);
            uvCopyOffset += metchaVerticesCharSum;
        }

        // Two triangles per quad, over local vertices 0-1-2 and 0-2-3, covering every layer in
        // order.
        int indiceCount = 0, startVertexIndex = 0;

        //Нарезка треугольников
        for (int i = 0; i < indicesCharacterLenthg; i++)
        {
            newTri[indiceCount++] = startVertexIndex;
            newTri[indiceCount++] = startVertexIndex + 1;
            newTri[indiceCount++] = startVertexIndex + 2;
            newTri[indiceCount++] = startVertexIndex;
            newTri[indiceCount++] = startVertexIndex + 2;
            newTri[indiceCount++] = startVertexIndex + 3;
            startVertexIndex += 4;
        }

        // Clearing first and assigning vertices before indices keeps the indices within the vertex
        // count Unity checks them against.
        m_textMesh.Clear(true);
        
        m_textMesh.vertices = newVect;
        m_textMesh.uv = newUv;
        m_textMesh.colors = newColors;
        m_textMesh.SetIndices(newTri, MeshTopology.Triangles, 0);
        // The material comes from the font, whose texture holds the glyphs the UVs point into.
        m_meshRenderer.sharedMaterial = _privateProperties.font.material;

        m_meshFilter.mesh = m_textMesh;

        //Cursor
        int startCursorVertIndex = m_searchCursorCharacterVertextIndex;
        // Without a cursor, the last generated quad is measured instead; the main loops skip that
        // quad as well.
        if (!m_cursorModeEnable){//Если всё же курсор выкл
            startCursorVertIndex = verts.Count - 4;
        }
                
        Vector3 cursor_vert1 = verts[startCursorVertIndex].position;
        Vector3 cursor_vert2 = verts[startCursorVertIndex + 1].position;
        Vector3 cursor_vert3 = verts[startCursorVertIndex + 2].position;
        Vector3 cursor_vert4 = verts[startCursorVertIndex + 3].position;

        // The rect spans vertex 0 to vertex 1 in x and vertex 3 to vertex 0 in y, so its yMin is
        // the quad's bottom.
        m_currentCursorRect = new Rect(cursor_vert1.x, cursor_vert4.y, cursor_vert2.x - cursor_vert1.x, cursor_vert1.y - cursor_vert4.y);
		
        Vector2 cursor_center = m_currentCursorRect.center;
        Vector3 cursor_boundsCenter = new Vector3(cursor_center.x, m_currentCursorRect.center.y);
        // Bounds takes a size, so width and height here give the cursor quad's full extent.
        Vector3 cursor_boundsExtents = new Vector3(m_currentCursorRect.width, m_currentCursorRect.height);
        Bounds cursor_charBounds = new Bounds(cursor_boundsCenter, cursor_boundsExtents);

        Bounds bounds;

        // With no visible glyph, the text bounds fall back to the cursor quad alone.
        if (m_visibleCharacterCount > 0){
            bounds = m_textMesh.bounds;
            bounds.Encapsulate(cursor_charBounds);
        }else{
            bounds = cursor_charBounds;
        }

        //Здесь мы находим не только область текста но и позицию на которой начинается наботки символов 
        //для того чтобы добится отображение текста по центру, нам надо сместиться на половину разницы между 
        //границами фибилдом и текстом + что мы собственно и делаем
        
        //От этого оффсета строим все остальные рисульки таким образом центрируем текст
        m_currentTextPossitionOffset = ((textFieldSizeScaled) * 0.5f) - new Vector2(-bounds.min.x, bounds.max.y);

        //Размеры всего текста
        m_currentTextDimension = new Vector2(bounds.size.x, bounds.size.y);

        //Размер с отрывом по краям, доп жирными вертексами
        bounds.Encapsulate(new Vector3(allTextLeftPositionMin, cursor_charBounds.min.y, 0));
        bounds.Encapsulate(new Vector3(allTextRightPositionMax, cursor_charBounds.max.y, 0));

        // Widening reuses the same bounds, so this value includes the glyphs, the cursor quad and
        // the zero-width quads.
        m_currentTextDimensionWithSpace = new Vector2(bounds.size.x, bounds.size.y);
        
        // Reached on every path that took a generator; the empty-text return exits before one is
        // taken.
        ResetTextGenerator(isEditorMode);
    }


    /// <summary>
    /// Edit mode gets a throwaway generator; play mode shares one singleton, so each use is paired
    /// with ResetTextGenerator.
    /// </summary>
    public static TextGenerator GetTextGenerator(bool offlineMode)
    {
        return offlineMode ? new TextGenerator() : MonoSingleton<TextGeneratorMono>.get.Generator;
    }

    /// <summary>
    /// offlineModeGenerator is used only in offline mode; otherwise the argument is ignored and the
    /// singleton's Populate runs.
    /// </summary>
    public static bool Populate(string text, TextGenerationSettings settings, TextGenerator offlineModeGenerator, bool offlineMode)
    {
        return offlineMode ? offlineModeGenerator.Populate(text, settings) : MonoSingleton<TextGeneratorMono>.get.Populate(text, settings);
    }

    public static void ResetTextGenerator(bool offlineMode)
    {
        if (!offlineMode)
            MonoSingleton<TextGeneratorMono>.get.ResetTextGenerator();
    }

    /// <summary>
    /// Serialized property bag edited in the Inspector and read by the setters and by Recalculate.
    /// </summary>
    [Serializable]
    public class TextProperties{
        public string text = "Hello FXF World!";

        public Font font;

        public int fontSize = 16;
        public float lineSpacing = 1f;

        public Color fontColorTop = new Color(1f, 1f, 1f, 1f);
        public Color fontColorBottom = new Color(1f, 1f, 1f, 1f);

        public bool enableShadow = false;
        public Color shadowColor = new Color(0f, 0f, 0f, 1f);
        public Vector3 shadowDistance = new Vector3(1, -1, 0);

        public bool enableOutline = false;
        public Color outlineColor = new Color(0f, 0f, 0f, 1f);
        public float outLineWidth = 2f;

        public HORIZONTAL_ALIGMENT_ENUM horizontalAligment;
        public VERTICAL_ALIGMENT_ENUM verticalAligment;

        public TEXT_CLIP_METOD_ENUM textClipMetod;

        public float fontSizeScaleFactor = 1f; // 0 - fixed Scale, 1 - original scale

        public Vector2 textFieldSize = new Vector2(200, 50);

        public TEXT_CLIP_BY_LIMIT_ENUM textClipByLimit = TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_NO_CLIP;
    }

    static FXF_Text()
    {
        RECT_ZERO = new Rect();
    }
}

/// <summary>
/// Each frame it finds the object named TextField, replaces its ranges with one range giving
/// characters 2 to 4 a blue top color, and flags the mesh for rebuild.
/// </summary>
public class TEST_STANDART_FONT : MonoBehaviour{
    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		GameObject go = GameObject.Find("TextField");
        
        FXF_Text MyText = go.GetComponent<FXF_Text>();
        MyText.ClearColorRanges();
        MyText.SetColorRange(2, 3, Color.blue, Color.red);

        MyText.AplayColorRanges();
    }
}
