/*
 * Holds a tutorial dialog that places an NPC avatar on the left or right of the message and plays
 * the message through an animated text copy. ApplyParams reads the avatar, side and cut-scene
 * index, then hands off to the base form. The base form ends by calling UpdateWidgets, which moves
 * the NPC, text group and buttons to the chosen side and swaps the avatar image. When the form is
 * active in the hierarchy, UpdateWidgets also spawns a fresh TutorialTextControl from TextControl.
 * OnDisable hides that copy at once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class FormTutorial : FormWithParams
{
	/// <summary>
	/// Param keys for the avatar and the cut-scene index; ApplyParams uses the same strings as
	/// literals, and the "position" key has no constant here.
	/// </summary>
	public const string AvatarParamName = "avatar";

	public const string CutSceneParamName = "cut_scene";

	public PureGUI.PureWidget Root;

	public TutorialTextControl TextControl;

	public AnimationCurve TextPositionCurve;

	public AnimationCurve TextAlphaCurve;

	/// <summary>
	/// The live animated copy of the message, or null; at most one is kept, and
	/// UpdateDynamicMessage hides and replaces it each time.
	/// </summary>
	private TutorialTextControl dynamicMessage;

	public PureGUI.PureResourceSprite AvatarSprite;

	public NPCEffect NPCEffect;

	public PureGUI.PureWidget NPC;

	[HideInInspector]
	public FormTutorial.Avatars Avatar;

	/// <summary>
	/// Static, so every FormTutorial shares one side, and the last side applied stays in effect
	/// until the next ApplyParams sets it again.
	/// </summary>
	[HideInInspector]
	public static FormTutorial.AvatarPositions AvatarPosition = FormTutorial.AvatarPositions.left;

	[HideInInspector]
	public int CutScene;

	/// <summary>
	/// The left-side X values are read once from the scene layout by InitializePositions; the NPC's
	/// right-side X is the mirror of its left X.
	/// </summary>
	private float _npcLeftPosition;

	private float _npcRightPosition;

	private float _textGroupLeftPosition;

	private float _buttonLeftPosition;

	private float _secondButtonLeftPosition;

	/// <summary>
	/// The right-side X values for the text group and the two buttons are fixed numbers, not
	/// derived from the layout.
	/// </summary>
	private float _textGroupRightPosition = -137f;

	private float _buttonRightPosition = 169f;

	private float _secondButtonRightPosition = -80f;

	private bool _positionsInitialized;

	public FormTutorial()
	{
	}

	public override void ApplyParams(Dictionary<string, object> params_)
	{
		// If the "position" value does not parse as an AvatarPositions name, the side falls back
		// to left.
		if (!EnumUtils.TryParse<FormTutorial.AvatarPositions>(DictionaryUtils.GetValueOrDefault<string, object>(params_, "position", FormTutorial.AvatarPositions.left.ToString()), out FormTutorial.AvatarPosition))
		{
			FormTutorial.AvatarPosition = FormTutorial.AvatarPositions.left;
		}
		// The value is turned into a string and parsed by enum name, so both an Avatars value and
		// a string such as "pirate" work; with no key the default is none.
		this.Avatar = (FormTutorial.Avatars)((int)Enum.Parse(typeof(FormTutorial.Avatars), DictionaryUtils.GetValueOrDefault<string, object>(params_, "avatar", FormTutorial.Avatars.none).ToString()));
		// A missing key yields 0; a present value is unboxed straight to int.
		this.CutScene = (int)DictionaryUtils.GetValueOrDefault<string, object>(params_, "cut_scene", 0);
		// Base is called last because base.ApplyParams ends with UpdateWidgets, which needs Avatar
		// and AvatarPosition already set.
		base.ApplyParams(params_);
	}

	private void Close_PureMessage(object sender)
	{
		this.OnCloseClicked(sender);
	}

	protected override void Clear()
	{
		this.Avatar = FormTutorial.Avatars.none;
		base.Clear();
	}

	private void ForceClose_PureMessage(object sender)
	{
		this.OnForceCloseClicked();
	}

	/// <summary>
	/// Captures the left layout only on the first call; it must run before any right-side move, or
	/// mirrored values would be stored as the left ones.
	/// </summary>
	private void InitializePositions()
	{
		if (this._positionsInitialized)
		{
			return;
		}
		this._npcLeftPosition = this.NPC.Widget.Transform.X;
		// Example: a left NPC X of -300 gives a right X of 300.
		this._npcRightPosition = -this.NPC.Widget.Transform.X;
		this._textGroupLeftPosition = this.TextGroup.Transform.X;
		this._buttonLeftPosition = this.ContinueButton.Transform.X;
		this._secondButtonLeftPosition = this.SecondButton.Transform.X;
		this._positionsInitialized = true;
	}

	private void Ok_PureMessage(object sender)
	{
		this.OnOk(sender);
	}

	protected override void OnDisable()
	{
		if (this.dynamicMessage != null)
		{
			// The old copy is removed without its fade so it cannot linger on screen while the
			// form is off.
			this.dynamicMessage.HideImmediately();
		}
		this.dynamicMessage = null;
		base.OnDisable();
	}

	protected override void OnEnable()
	{
		this.SecondButton.SetGrayscalesValueForStates(true);
		// The form's own message label stays hidden; the text the player sees is the animated copy
		// made in UpdateDynamicMessage.
		this.MessageSprite.Active = false;
		base.OnEnable();
		MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "npc_dialog"));
	}

	public void ShowCloseButton()
	{
		// The button shows only when the LibModel singleton exists and reports the tutorial as
		// completed; otherwise it is hidden.
		this.CloseButton.Active = (!ClassSingleton<LibModel>.isInstantinated ? false : ClassSingleton<LibModel>.get.TutorialCompleted());
	}

	public void ShowSecondButton()
	{
		this.SecondButton.Active = (!ClassSingleton<LibModel>.isInstantinated ? false : ClassSingleton<LibModel>.get.TutorialCompleted());
	}

	private void SecondButton_PureMessage(object sender)
	{
		this.OnSecondButton(sender);
	}

	/// <summary>
	/// Builds a new animated message: it hides any previous copy, instantiates TextControl at the
	/// label's position, copies the label's setup, assigns the two curves and starts Show.
	/// </summary>
	public void UpdateDynamicMessage()
	{
		if (this.dynamicMessage != null)
		{
			this.dynamicMessage.Hide();
			this.dynamicMessage = null;
		}
		// The spawn point is the label's world position plus its grandparent's world position.
		Vector3 position = this.MessageSprite.transform.position + this.MessageSprite.Transform.Parent.Parent.transform.position;
		this.dynamicMessage = UnityEngine.Object.Instantiate(this.TextControl, position, Quaternion.identity) as TutorialTextControl;
		this.dynamicMessage.SetupFromAnother(this.MessageSprite, this.MessageSprite.Transform.Parent.Parent);
		this.dynamicMessage.PositionCurve = this.TextPositionCurve;
		this.dynamicMessage.AlphaCurve = this.TextAlphaCurve;
		this.dynamicMessage.Show();
	}

	public override void UpdateWidgets()
	{
		this.InitializePositions();
		this.MessageSprite.Active = false;
		// The base lays out the vertical positions and texts first; this override then sets the X
		// positions and the avatar.
		base.UpdateWidgets();
		// With no avatar, the avatar sprite and the NPC effect are both hidden, and the widgets
		// keep whatever X they last had.
		if (this.Avatar == FormTutorial.Avatars.none)
		{
			this.AvatarSprite.Active = false;
			this.NPCEffect.gameObject.SetActive(false);
		}
		else
		{
			// Only left is handled explicitly, so top and bottom get the right-side layout.
			if (FormTutorial.AvatarPosition == FormTutorial.AvatarPositions.left)
			{
				this.NPC.Transform.X = this._npcLeftPosition;
				this.TextGroup.Transform.X = this._textGroupLeftPosition;
				this.MessageSprite.SetTextAlignment(TextAnchor.MiddleLeft);
				this.ContinueButton.Transform.X = this._buttonLeftPosition;
				this.SecondButton.Transform.X = this._secondButtonLeftPosition;
			}
			else
			{
				this.NPC.Transform.X = this._npcRightPosition;
				this.TextGroup.Transform.X = this._textGroupRightPosition;
				this.MessageSprite.SetTextAlignment(TextAnchor.MiddleRight);
				this.ContinueButton.Transform.X = this._buttonRightPosition;
				this.SecondButton.Transform.X = this._secondButtonRightPosition;
			}
			this.NPC.Transform.UpdateTransform();
			this.ContinueButton.Transform.UpdateTransform();
			this.SecondButton.Transform.UpdateTransform();
			this.TextGroup.Transform.UpdateTransform();
			this.NPCEffect.gameObject.SetActive(false);
			this.AvatarSprite.Active = false;
			// Keeps the folder part of the current URI, including the last slash; for example
			// "npc/pirate" gives "npc/", and a URI with no slash gives an empty prefix.
			string str = this.AvatarSprite.ResourceUri.Substring(0, this.AvatarSprite.ResourceUri.LastIndexOf("/") + 1);
			// After these checks, each sprite is flipped when the side is left and unflipped when
			// it is right; for top or bottom its flip state is left as it was.
			if (FormTutorial.AvatarPosition == FormTutorial.AvatarPositions.left && !this.NPCEffect.IconEffect.Icon.NormalState.Sprite.isHFlipped || FormTutorial.AvatarPosition == FormTutorial.AvatarPositions.right && this.NPCEffect.IconEffect.Icon.NormalState.Sprite.isHFlipped)
			{
				this.NPCEffect.IconEffect.Icon.NormalState.Sprite.HFlip();
			}
			if (FormTutorial.AvatarPosition == FormTutorial.AvatarPositions.left && !this.AvatarSprite.NormalState.Sprite.isHFlipped || FormTutorial.AvatarPosition == FormTutorial.AvatarPositions.right && this.AvatarSprite.NormalState.Sprite.isHFlipped)
			{
				this.AvatarSprite.NormalState.Sprite.HFlip();
			}
			// The avatar's enum name becomes the file name, so "npc/" plus ally gives "npc/ally"
			// for both the effect icon and the sprite.
			string avatarUri = string.Concat(str, this.Avatar.ToString());
			this.NPCEffect.IconEffect.Icon.ResourceUri = avatarUri;
			this.AvatarSprite.ResourceUri = avatarUri;
			this.AvatarSprite.Active = true;
			this.NPCEffect.gameObject.SetActive(true);
			// The dialog sound plays again on avatar changes only while the form is shown, in
			// addition to the one played in OnEnable.
			if (this.Widget.Active)
			{
				MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "npc_dialog"));
			}
		}
		// The copy is spawned only while the form is active in the hierarchy; OnDisable has
		// already discarded any earlier copy.
		if (base.gameObject.activeInHierarchy)
		{
			this.UpdateDynamicMessage();
		}
	}

	public enum AvatarPositions
	{
		left,
		right,
		top,
		bottom
	}

	public enum Avatars
	{
		none,
		pirate,
		ally,
		marine
	}
}
