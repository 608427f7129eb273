namespace PureGUI
{
	/// <summary>
	/// Handler of the static PureForm.OnFormOpened and OnFormClosed notifications.
	/// </summary>
	public delegate void PureFormCallback(PureForm form);
}
