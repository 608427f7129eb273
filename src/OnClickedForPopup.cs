using System.Collections.Generic;

/// <summary>
/// Raised by a form icon whose click opens an info popup, with the popup's parameters.
/// </summary>
public delegate void OnClickedForPopup(Dictionary<string, object> params_);
