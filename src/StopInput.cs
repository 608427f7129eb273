/// <summary>
/// Asked while input runs; true stops the input.
/// </summary>
public delegate bool StopInput();
