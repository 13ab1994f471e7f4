public delegate void OnServerResponse(string httpErr);
