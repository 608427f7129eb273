/// <summary>
/// Takes no arguments and returns nothing; a handler for the enter key.
/// </summary>
public delegate void OnEnterKeyPressed();
