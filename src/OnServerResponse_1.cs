public delegate void OnServerResponse<ResponseT>(string httpErr, ResponseT response);
