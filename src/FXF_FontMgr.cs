/*
 * Keeps one FXF_Font for each Unity font used by a text passed to RegisterText. It also holds the
 * pixels-per-world-unit ratio that text components use to scale their font size and their
 * transform. CalculatePixelSizeForThisProjection derives that ratio from an orthographic camera
 * and, when it changes, walks all fonts to rebuild their texts. The lost-device helpers hook the
 * same walk to RestoreAfterLostDevice. The first font registered becomes the default font that
 * CheckDefaultFontContainChar probes by laying out one bold character.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FXF_FontMgr : SubsystemMgrBase<FXF_FontMgr>
{
    // CONSTRUCTOR\DESTRUCTOR  ==========================================================================
    public FXF_FontMgr()
    {
    }

    ~FXF_FontMgr()
    {
        Debug.LogWarning("FXF_FontMgr DESTRUCTOR");
    }
    
    // LOGIC  ===========================================================================================

    private static Dictionary<Font, FXF_Font> m_FontDictionary = new Dictionary<Font, FXF_Font>();
    /// <summary>
    /// Pixels per world unit; 1 means no scaling, and FXF_Text divides by it when converting sizes
    /// back to parent units.
    /// </summary>
    private float m_pixelUnitSize = 1.0f;
    /// <summary>
    /// Static, so it is shared by every manager instance and set only by the first registered font.
    /// </summary>
    private static Font m_defaultFont = null;
    
    /// <summary>
    /// Guards against adding the handler twice; each Try method acts only when the flag shows the
    /// opposite state.
    /// </summary>
    private bool _subscribedToLostDeviceCheckerMgr = false;
    
    protected override void OnMgrCreated()
    {
        Debug.LogWarning("FXF_FontMgr CONSTRUCTOR");
    }

    private void TrySubscribeToLostDeviceCheckerMgr()
    {
        if (_subscribedToLostDeviceCheckerMgr)
            return;
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice += RebuldAllTextFields;
        fxLog.Debug(this, "Subscribed To LostDeviceCheckerMgr");

        _subscribedToLostDeviceCheckerMgr = true;
    }

    private void TryUnsubscribeFromLostDeviceCheckerMgr()
    {
        if (_subscribedToLostDeviceCheckerMgr)
        {
            SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice -= RebuldAllTextFields;
            fxLog.Debug(this, "Unsubscribed From LostDeviceCheckerMgr");

            _subscribedToLostDeviceCheckerMgr = false;
        }
    }
    
    public float GetPixelUnitSize()
    {
        return m_pixelUnitSize;
    }

    public void CalculatePixelSizeForThisProjection(Camera in_camera)
    {
        // Example: orthographicSize 5 and a camera 1080 pixels high give a view 10 units high and
        // 108 pixels per unit.
        float projectionHeightInUnite = in_camera.orthographicSize * 2.0f;
        float pixelUnitSizeBefore = m_pixelUnitSize;
        m_pixelUnitSize = in_camera.pixelHeight / projectionHeightInUnite;
        // Exact float comparison: only a changed ratio triggers the rebuild of every registered
        // text.
        if (m_pixelUnitSize != pixelUnitSizeBefore)
        {
            RebuldAllTextFields();
        }
    }

    public void ResetFontMgr()
    {
        m_pixelUnitSize = 1.0f;
    }

    public void RebuldAllTextFields()
    {
        foreach (KeyValuePair<Font, FXF_Font> kvp in m_FontDictionary)
        {
            kvp.Value.RebuildAllText();
        }
    }
    
    public static void SendMessageOnGame(string in_message, bool in_withSound = false)
    {
    }

    public void RegisterText(FXF_Text in_text)
    {
        // Texts without a font are not registered, so they get no rebuild notifications.
        Font uFont = in_text.Font;
        if ( uFont != null )
        {
            FXF_Font fxFont = null;
            if (m_FontDictionary.ContainsKey(uFont))
                fxFont = m_FontDictionary[uFont];
            else
            {
                fxFont = new FXF_Font(uFont);
                m_FontDictionary.Add(uFont, fxFont);
            }
            fxFont.AddText(in_text);
            
            if( m_defaultFont == null )
                m_defaultFont = uFont;
        }
    }

    public bool CheckDefaultFontContainChar(char in_char)
    {
        // Without the runtime generator singleton the probe cannot run, and the answer is false
        // even in the editor.
        if (TextGeneratorMono.isInstantinated == false )
            return false;

        if (m_defaultFont == null)
            return false;
        
        TextGenerationSettings settings;
        settings = new TextGenerationSettings();
        settings.generateOutOfBounds = true;
        settings.horizontalOverflow = HorizontalWrapMode.Overflow;
        settings.verticalOverflow = VerticalWrapMode.Overflow;
        settings.resizeTextForBestFit = false;
        settings.font = m_defaultFont;
        settings.fontSize = 10;
        settings.fontStyle = FontStyle.Bold;
        settings.lineSpacing = 1;
        
        // True only in the editor outside play mode, where a fresh generator is created instead of
        // the shared singleton.
        var isDefailtGenerator = Application.isPlaying == false && Application.isEditor;
        TextGenerator generator = FXF_Text.GetTextGenerator(isDefailtGenerator);
        
        FXF_Text.Populate(in_char.ToString(), settings, generator, isDefailtGenerator);
        
        bool charIsGenEmptyLabel = false;
        
        IList<UIVertex> verts = generator.verts;
        // Skips the last quad: 8 vertices give count 1, so only the quad at index 0 is tested;
        // with 4 or fewer vertices nothing is tested and the result is false.
        int count = verts.Count / 4 - 1;
        int vertsSizeLimit = count * 4;
        for (int index = 0; index < vertsSizeLimit; index += 4)
        {
            // A quad wider than float.Epsilon means the font produced a visible glyph for the
            // character.
            float diff = verts[index + 1].position.x - verts[index].position.x;
            if (diff > float.Epsilon)
            {
                charIsGenEmptyLabel = true;
                break;
            }
        }
        
        // Releases the shared runtime generator; this does nothing in edit mode.
        FXF_Text.ResetTextGenerator(isDefailtGenerator);

        return charIsGenEmptyLabel;
    }
}
