/// <summary>
/// Called with the user after a social sign-in.
/// </summary>
public delegate void socApiUserInfoCallback(SocialAPI.User user);
