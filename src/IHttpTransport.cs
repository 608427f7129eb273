using System;

/// <summary>
/// Sends REST requests and reports the result through a callback.
/// </summary>
public interface IHttpTransport
{
    /// <summary>
    /// The outcome is delivered only through the callback, which takes two strings; the method
    /// itself returns nothing.
    /// </summary>
    void sendRest(HttpRequest request, Action<string, string> callback);
}
