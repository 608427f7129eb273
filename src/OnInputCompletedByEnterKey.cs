/// <summary>
/// Called when input ends with the enter key (or its emulation); the returned text becomes the
/// keyboard text.
/// </summary>
public delegate string OnInputCompletedByEnterKey(string result, bool enterKeyPressedEmulation);
