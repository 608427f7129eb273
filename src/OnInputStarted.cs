/// <summary>
/// Takes no arguments and returns nothing; raised as text input begins.
/// </summary>
public delegate void OnInputStarted();
