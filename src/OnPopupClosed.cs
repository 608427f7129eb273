/// <summary>
/// Raised by a popup when it has closed.
/// </summary>
public delegate void OnPopupClosed(PopupInterface sender);
