/// <summary>
/// A typed server-response callback that, unlike OnServerResponse, returns a bool.
/// </summary>
public delegate bool StageServerResponse<ResponseT>(string httpErr, ResponseT response);
