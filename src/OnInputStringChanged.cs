/// <summary>
/// Called when the typed text changes; the returned text replaces it.
/// </summary>
public delegate string OnInputStringChanged(string text);
