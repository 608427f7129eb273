/// <summary>
/// Returns the AI version to use: 12 by default, or the model's replay AI version while the app is
/// in replay state.
/// </summary>
public static class AIVersionHelper
{
    private static int GetAIVersion()
    {
        int aiVersion = 12;
        if (App.isInstantinated && ClassSingleton<LibModel>.isInstantinated
            && App.instance.AppState == AppState.Replay)
        {
            aiVersion = ClassSingleton<LibModel>.instance.ReplayAIVersion;
        }
        return aiVersion;
    }
}
