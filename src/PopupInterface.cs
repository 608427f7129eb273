/// <summary>
/// What PopupManager and App need from a popup form: FormPopup and FormPopupWarning implement it.
/// One popup is shown at a time; OnClosed lets the manager show the next one.
/// </summary>
public interface PopupInterface
{
	event OnPopupClosed OnClosed;

	void InitializePopup(PopupParameters param, OnPopupActionQuery onActionQuery = null);

	void ClosePopup();

	void ShowPopup();

	bool IsActive();

	bool IgnoreBackButton();
}
