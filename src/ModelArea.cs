/// <summary>
/// Top-level areas of the model used as the first and second keys of LibModel.Get and Set.
/// </summary>
public static class ModelArea
{
	public const string USER = "user";
	public const string OTHER = "other";
}
