/// <summary>
/// Called with the Facebook profile request's error (null on success) and result.
/// </summary>
public delegate void socApiFbUserInfoCallback(string error, object result);
