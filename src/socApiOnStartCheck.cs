/// <summary>
/// Called when the platform's start check is over, with the signed-in user.
/// </summary>
public delegate void socApiOnStartCheck(SocialAPI.User user);
