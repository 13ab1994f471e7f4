/// <summary>
/// Callbacks receiving an HTTP error string, optionally paired with a typed response.
/// </summary>
public delegate void OnServerResponse(string httpErr);
public delegate void OnServerResponse<ResponseT>(string httpErr, ResponseT response);
