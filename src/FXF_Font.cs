/*
 * Groups the text components that share one Unity font. The constructor adds a handler to that
 * font's texture-rebuild callback, so when Unity regenerates the font's glyph texture, each
 * registered text rebuilds its mesh.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FXF_Font
{
    private HashSet<FXF_Text> m_textSet = new HashSet<FXF_Text>();

    public FXF_Font(Font in_UnityFont)
    {
        if (in_UnityFont != null)
            in_UnityFont.textureRebuildCallback = (Font.FontTextureRebuildCallback)Delegate.Combine(in_UnityFont.textureRebuildCallback, new Font.FontTextureRebuildCallback(this.OnTextureRebuild));
    }

    public void AddText( FXF_Text in_text)
    {
        // Destroyed components compare equal to null under Unity's overloaded equality, so they
        // are pruned on each insertion.
        m_textSet.RemoveWhere(t => t == null);
        if (!m_textSet.Contains(in_text))
            m_textSet.Add(in_text);
    }

    public void RebuildAllText()
    {
        foreach (FXF_Text text in m_textSet)
        {
            // Entries that compare equal to null are skipped; the next AddText drops them.
            if (text != null)
                text.OnNotifyWhatFontTextureWasRebuilt();
        }
    }

    private void OnTextureRebuild()
    {
        fxLog.Warn(this, "OnTextureRebuild");
        RebuildAllText();
    }
}
