using System.Collections.Generic;

/// <summary>
/// Called with the friends a social network returned.
/// </summary>
public delegate void socApiGetFriends(List<SocialAPI.Friend> friends);
