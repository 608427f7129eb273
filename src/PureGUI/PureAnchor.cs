/*
 * Converts screen-anchor choices and sprite anchors into 2D offsets measured from a centre point.
 * RecalculateAlign turns a PureAnchorAlign into a half-screen offset, scaled by the camera's
 * AspectDPI. NormalStateOffset turns the anchor of a widget's normal-state sprite into the shift
 * from that anchor to the sprite's centre. Both keep no state and return a zero vector when there
 * is nothing to measure.
 */
using UnityEngine;

namespace PureGUI
{
	public static class PureAnchor {
		
		public static Vector2 RecalculateAlign(PureAnchorAlign in_align)
		{
			Vector2 vAlign = new Vector2();
			
			float fScreenWidht = 0.0f;
			float fScreenHeight = 0.0f;
			
			// The sizes stay 0 when the game is playing without a PureCamera, so every alignment
			// then yields (0,0). In edit mode the Instance is read either way.
			if(PureCamera.IsInstantiated || !Application.isPlaying)
			{
				fScreenWidht = PureCamera.Instance.ScreenWidth * PureCamera.Instance.AspectDPI;
				fScreenHeight = PureCamera.Instance.ScreenHeight * PureCamera.Instance.AspectDPI;
			}
			
			// Each case adds half the scaled width or height. For example, ScreenWidth 1024 with
			// AspectDPI 1 gives x = -512 for Left. Top cases make y negative and bottom cases make
			// it positive. Any value without a case returns (0,0).
			switch (in_align)
			{
			case PureAnchorAlign.Left:
				{
					vAlign.x -= fScreenWidht / 2;
					break;
				}
			case PureAnchorAlign.Right:
				{
					vAlign.x += fScreenWidht / 2;
					break;
				}
			case PureAnchorAlign.Top:
				vAlign.y -= fScreenHeight / 2;
				break;
			case PureAnchorAlign.Bottom:
				vAlign.y += fScreenHeight / 2;
				break;
			case PureAnchorAlign.TopLeft:
				vAlign.x -= fScreenWidht / 2;
				vAlign.y -= fScreenHeight / 2;
				break;
			case PureAnchorAlign.TopRight:
				vAlign.x += fScreenWidht / 2;
				vAlign.y -= fScreenHeight / 2;
				break;
			case PureAnchorAlign.BottomLeft:
				vAlign.x -= fScreenWidht / 2;
				vAlign.y += fScreenHeight / 2;
				break;
			case PureAnchorAlign.BottomRight:
				vAlign.x += fScreenWidht / 2;
				vAlign.y += fScreenHeight / 2;
				break;
			}			
			return vAlign;
		}
		
		public static Vector2 NormalStateOffset(PureTransform in_transform)
		{
			if(in_transform == null || in_transform.Widget == null) 
				return Vector2.zero;
			PureState normalState = in_transform.Widget.NormalState;
			if(normalState == null)
				return Vector2.zero;
			
			Vector2 v2 = new Vector2();
			// The result points from the anchor to the sprite centre: TopLeft on a 100x50 sprite
			// gives (50, -25). Anchors without a case give (0,0).
			switch (normalState.SpriteBase.anchor)
			{
			case exPlane.Anchor.TopLeft:
				v2.x = normalState.SpriteBase.Size.x / 2;
				v2.y = -normalState.SpriteBase.Size.y / 2;
				break;
			case exPlane.Anchor.TopCenter:
				v2.y = -normalState.SpriteBase.Size.y / 2;
				break;
			case exPlane.Anchor.TopRight:
				v2.x = -normalState.SpriteBase.Size.x / 2;
				v2.y = -normalState.SpriteBase.Size.y / 2;
				break;
			case exPlane.Anchor.MidLeft:
				v2.x = normalState.SpriteBase.Size.x / 2;
				break;
			case exPlane.Anchor.MidRight:
				v2.x = -normalState.SpriteBase.Size.x / 2;
				break;
			case exPlane.Anchor.BotLeft:
				v2.x = normalState.SpriteBase.Size.x / 2;
				v2.y = normalState.SpriteBase.Size.y / 2;
				break;
			case exPlane.Anchor.BotCenter:
				v2.y = normalState.SpriteBase.Size.y / 2;
				break;
			case exPlane.Anchor.BotRight:
				v2.x = -normalState.SpriteBase.Size.x / 2;
				v2.y = normalState.SpriteBase.Size.y / 2;
				break;
			}
			return v2;
		}
	}
}
