namespace PureGUI
{
	/// <summary>
	/// Sound category of a widget; GuiSoundController picks the click sound by it.
	/// </summary>
	public enum SoundTags
	{
		None,
		Button,
		AutoButton,
		CheckBox,
		Form,
		Icon
	}
}
