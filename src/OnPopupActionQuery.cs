/// <summary>
/// Raised by a popup button that asks the app to run an action (and maybe open a url).
/// </summary>
public delegate void OnPopupActionQuery(string action, string url, bool disableBlurscreen);
