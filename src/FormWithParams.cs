/*
 * Base for dialogs filled from a string-keyed params dictionary. ApplyParams reads title, message,
 * button texts, close button, handler name and delay, localizing texts where L10N has an entry,
 * then copies all params and calls the virtual UpdateWidgets. UpdateWidgets sizes the layout from
 * the message's rendered height. Button clicks go to callbacks, with OK passing HandlerName and
 * the copied Params. Further dialogs can be queued and applied in turn with DequeueParamsAndApply.
 * OnDisable clears all fields and the queue.
 */
using PureGUI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FormWithParams : PureForm
{
	/// <summary>
	/// Keys ApplyParams reads from the params dictionary.
	/// </summary>
	public const string TitleParamName = "title";

	public const string MessageParamName = "description";

	public const string ButtonTextParamName = "button";

	public const string SecondButtonTextParamName = "second_button";

	public const string HandlerNameParamName = "on_button";

	public const string DelayParamName = "delay";

	public const string ShowCloseButtonParamName = "close_button";

	public string Title;

	public string Message;

	public string ButtonText;

	public string SecondButtonText;

	public int Delay;

	public PureButton ContinueButton;

	public PureButton SecondButton;

	public PureButton CloseButton;

	public PureFXFLabelWidget MessageSprite;

	public PureResourceSprite NPCBorder;

	public PureFXFLabelWidget ButtonTextSprite;

	public PureFXFLabelWidget SecondButtonTextSprite;

	public PureWidget TextGroup;

	public CallbackForm OnCloseClickedCallback;

	public CallbackStrDict OnOkCallback;

	public Callback OnSecondButtonCallback;

	public CallbackForm OnForceCloseClickedCallback;

	public string HandlerName;

	/// <summary>
	/// Copy of the last applied params, handed to OnOkCallback together with HandlerName.
	/// </summary>
	public Dictionary<string, object> Params;

	/// <summary>
	/// Params for follow-up messages, applied one at a time by DequeueParamsAndApply.
	/// </summary>
	public Queue<Dictionary<string, object>> NextMessageParams;

	public float ButtonOffsetFromTextY;

	/// <summary>
	/// Layout Y of TextGroup, captured on the first UpdateWidgets and used as the base for every
	/// later centering.
	/// </summary>
	private float _textGroupPos;

	private bool _initialized;

	public FormWithParams()
	{
		this.ButtonText = GlobalConstants.DialogStrings.Ok;
		this.SecondButtonText = GlobalConstants.DialogStrings.Ok;
		this.ButtonOffsetFromTextY = 10f;
		this.HandlerName = string.Empty;
		this.Params = new Dictionary<string, object>();
		this.NextMessageParams = new Queue<Dictionary<string, object>>();
	}

	public virtual void ApplyParams(Dictionary<string, object> params_)
	{
		this.Params.Clear();
		this.Title = DictionaryUtils.GetValueOrDefault<string, object>(params_, "title", string.Empty).ToString();
		this.Message = DictionaryUtils.GetValueOrDefault<string, object>(params_, "description", string.Empty).ToString();
		// If L10N returns a non-empty text for the raw value, that text replaces it; otherwise the
		// raw value is kept.
		string localizedL10NInfo = L10N.GetLocalizedL10NInfo(this.Message, false);
		if (!string.IsNullOrEmpty(localizedL10NInfo))
		{
			this.Message = localizedL10NInfo;
		}
		this.MessageSprite.TextWithColor = this.Message;
		this.ButtonText = DictionaryUtils.GetValueOrDefault<string, object>(params_, "button", string.Empty).ToString();
		localizedL10NInfo = L10N.GetLocalizedL10NInfo(this.ButtonText, false);
		if (!string.IsNullOrEmpty(localizedL10NInfo))
		{
			this.ButtonText = localizedL10NInfo;
		}
		this.SecondButtonText = DictionaryUtils.GetValueOrDefault<string, object>(params_, "second_button", string.Empty).ToString();
		// Visibility is decided from the raw text, before localization, so any non-empty value
		// shows the button.
		this.SecondButton.Active = !string.IsNullOrEmpty(this.SecondButtonText);
		localizedL10NInfo = L10N.GetLocalizedL10NInfo(this.SecondButtonText, false);
		if (!string.IsNullOrEmpty(localizedL10NInfo))
		{
			this.SecondButtonText = localizedL10NInfo;
		}
		// The close button shows only when the params hold a true boolean; a missing key hides it.
		this.CloseButton.Active = (bool)DictionaryUtils.GetValueOrDefault<string, object>(params_, "close_button", false);
		this.HandlerName = DictionaryUtils.GetValueOrDefault<string, object>(params_, "on_button", string.Empty).ToString();
		// The value is parsed from its string form, so both an int and a numeric string are
		// accepted.
		this.Delay = int.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "delay", 0).ToString());
		// Params was cleared above, so this holds exactly the new entries.
		foreach (KeyValuePair<string, object> param in params_)
		{
			this.Params.Add(param.Key, param.Value);
		}
		// UpdateWidgets is virtual, so subclasses lay out with the values just read.
		this.UpdateWidgets();
	}

	private void Close_PureMessage(object sender)
	{
		this.OnCloseClicked(sender);
	}

	/// <summary>
	/// Resets every text, the handler name, the delay and the queue; widget texts keep their
	/// content until the next UpdateWidgets.
	/// </summary>
	protected virtual void Clear()
	{
		this.Params.Clear();
		this.Title = string.Empty;
		this.Message = string.Empty;
		this.ButtonText = string.Empty;
		this.SecondButtonText = string.Empty;
		this.HandlerName = string.Empty;
		this.Delay = 0;
		this.NextMessageParams.Clear();
	}

	public virtual void DequeueParamsAndApply()
	{
		// With nothing queued, the close callback runs instead of showing another message.
		if (this.NextMessageParams.Count <= 0)
		{
			this.OnCloseClicked(this);
		}
		else
		{
			this.ApplyParams(this.NextMessageParams.Dequeue());
		}
	}

	public virtual void EnqueueParams(Dictionary<string, object> params_)
	{
		this.NextMessageParams.Enqueue(params_);
	}

	private void ForceClose_PureMessage(object sender)
	{
		this.OnForceCloseClicked();
	}

	public void OnCloseClicked(object sender)
	{
		if (this.OnCloseClickedCallback != null)
		{
			this.OnCloseClickedCallback(this);
		}
	}

	public void OnForceCloseClicked()
	{
		if (this.OnForceCloseClickedCallback != null)
		{
			this.OnForceCloseClickedCallback(this);
		}
	}

	public void OnOk(object sender)
	{
		if (this.OnOkCallback != null)
		{
			this.OnOkCallback(this.HandlerName, this.Params);
		}
	}

	public void OnSecondButton(object sender)
	{
		if (this.OnSecondButtonCallback != null)
		{
			this.OnSecondButtonCallback();
		}
	}

	private void Ok_PureMessage(object sender)
	{
		this.OnOk(sender);
	}

	protected override void OnDisable()
	{
		// Clearing on disable means the next show starts with an empty queue and empty texts.
		this.Clear();
		base.OnDisable();
	}

	private void SecondButton_PureMessage(object sender)
	{
		this.OnSecondButton(sender);
	}

	/// <summary>
	/// Does not change SecondButton's visibility, which only ApplyParams sets.
	/// </summary>
	public void SetAllMessages(string title, string text, string button_text, string second_button_text)
	{
		this.Title = title;
		this.Message = text;
		this.MessageSprite.TextWithColor = this.Message;
		this.ButtonText = button_text;
		this.SecondButtonText = second_button_text;
		this.UpdateWidgets();
	}

	public void SetMessage(string text)
	{
		this.Message = text;
		this.UpdateWidgets();
	}

	public override void UpdateWidgets()
	{
		if (!this._initialized)
		{
			this._textGroupPos = this.TextGroup.Transform.Y;
			this._initialized = true;
		}
		this.MessageSprite.TextWithColor = this.Message;
		this.ButtonTextSprite.Text = this.ButtonText;
		this.SecondButtonTextSprite.Text = this.SecondButtonText;
		// Rendered height of the message, which drives every vertical position below.
		float single = PureTextHelper.TextHeight(this.MessageSprite);
		// Centers text plus gap plus button on the stored base; for example base 0, height 60, gap
		// 10 and button 40 give -55.
		this.TextGroup.Transform.Y = this._textGroupPos - (single + this.ButtonOffsetFromTextY + this.ContinueButton.Transform.Height) / 2f;
		this.TextGroup.Transform.UpdateTransform();
		// Places the button just below the text: with the same numbers, 60 + 20 + 10 = 90.
		this.ContinueButton.Transform.Y = single + this.ContinueButton.Transform.Height / 2f + this.ButtonOffsetFromTextY;
		this.ContinueButton.Transform.UpdateTransform();
		this.SecondButton.Transform.Y = single + this.ContinueButton.Transform.Height / 2f + this.ButtonOffsetFromTextY;
		this.SecondButton.Transform.UpdateTransform();
		// The close button sits above the group's origin by half its height plus the gap.
		this.CloseButton.Transform.Y = -this.CloseButton.Transform.Height / 2f - this.ButtonOffsetFromTextY;
		this.CloseButton.Transform.UpdateTransform();
		// After the tutorial the continue button keeps its normal trigger area.
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			this.ContinueButton.TriggerOverflowX = 0f;
			this.ContinueButton.TriggerOverflowY = 0f;
			this.ContinueButton.TriggerOffsetY = 0f;
			this.ContinueButton.TriggerOffsetX = 0f;
		}
		else
		{
			// During the tutorial the trigger area is sized from the full screen and shifted back
			// by the button's own position.
			this.ContinueButton.TriggerOverflowX = Screen.width * PureCamera.Instance.AspectDPI;
			this.ContinueButton.TriggerOverflowY = Screen.height * PureCamera.Instance.AspectDPI;
			this.ContinueButton.TriggerOffsetY = -(this.ContinueButton.Transform.Y + this.TextGroup.Transform.Y);
			this.ContinueButton.TriggerOffsetX = -this.ContinueButton.Transform.X;
		}
		// The message label's Y is set after the group so it follows the new group position.
		this.MessageSprite.Transform.Y = this.TextGroup.Transform.Y + single;
	}
}
