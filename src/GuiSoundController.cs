/*
 * Plays MasterAudio sounds for widget clicks and for form open and close, but only while the
 * static PlayGuiSounds flag is true, which it is not by default. Button, AutoButton, CheckBox and
 * Icon tags share a single click sound; forms sound only when their widget's tag is Form.
 */
using UnityEngine;
using PureGUI;

public class GuiSoundController : MonoBehaviour 
{
	public static bool PlayGuiSounds = false;

	public PureCamera PureCamera;

	void OnEnable()
	{
		PureWidget.OnWidgetClicked += OnWidgetClicked;
		PureAutoButton.OnAutoClick += OnWidgetClicked;

		PureForm.OnFormOpened += OnFormOpened;
		PureForm.OnFormClosed += OnFormClosed;
	}

	/// <summary>
	/// Unsubscribing from the static events stops them calling a disabled component.
	/// </summary>
	void OnDisable()
	{
		PureWidget.OnWidgetClicked -= OnWidgetClicked;
		PureAutoButton.OnAutoClick -= OnWidgetClicked;
		
		PureForm.OnFormOpened -= OnFormOpened;
		PureForm.OnFormClosed -= OnFormClosed;
	}

	void OnWidgetClicked (PureWidget widget)
	{
		if (!PlayGuiSounds) return;

		switch (widget.SoundTag)
		{
		case SoundTags.Button:
			MasterAudio.PlaySound("gui.button_click");
			break;
		case SoundTags.AutoButton:
			MasterAudio.PlaySound("gui.button_click");
			break;
		case SoundTags.CheckBox:
			MasterAudio.PlaySound("gui.button_click");
			break;
		case SoundTags.Form:
			break;
		case SoundTags.Icon:
			MasterAudio.PlaySound("gui.button_click");
			break;
		case SoundTags.None:
			break;
		}
	}

	void OnFormOpened(PureForm form)
	{
		if (!PlayGuiSounds) return;

		if (form.Widget.SoundTag != SoundTags.Form) return;
		
		Debug.Log("gui.open");
		MasterAudio.PlaySound("gui.open");
	}

	void OnFormClosed(PureForm form)
	{
		if (!PlayGuiSounds) return;

		if (form.Widget.SoundTag != SoundTags.Form) return;

		MasterAudio.PlaySound("gui.close");
	}
	
}
