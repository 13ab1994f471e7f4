/*
 * Sends protobuf messages over HTTP, optionally encrypted with XXTEA, and hands each result to a
 * callback. ConnectServer must run first: it generates a random session key and IV and sends them
 * under a default key. On a matching reply it stores the session id as the cookie and marks the
 * server connected, and Login and Request then encrypt with that session key. Every send goes
 * through the DoRequest coroutine, which brackets the call with loading broadcasts and stores the
 * outcome in respDict under an ID shared with the caller. Retry repeats the last call recorded in
 * lastRec.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SolneLia.Utilities.Silverlight;
using ProtoBuf;
using UnityEngine;
using Xxtea;

public class HttpBehaviour : SingletonBehaviour<HttpBehaviour>
{

    /// <summary>
    /// Server error codes. 900 is broadcast on timeout, and 901 is reported as the error text when
    /// connecting fails without an HTTP error.
    /// </summary>
    private class ExceptionConst
    {
        // server fail
        public const int ID_SERVER_FAILED = 900;
        public const int CLIENT_LOGIN_ERR = 901;
        public const int REPEATED_SESSION_ID = 902;
        public const int USER_NOT_EXIST = 903;
        public const int ZONE_NOT_EXIST = 904;
        public const int PLAYER_CANNT_CHOOSE_FIRST_WUJIANG = 905;
        public const int PLAYER_FIRST_WUJIANG_NOT_IN_LIST = 906;
        public const int ACCOUNT_LOGIN_DIFFERENT_ZONE = 907;
        public const int WRONG_PB = 908;
        public const int PLAYER_WUJIANG_EXIST = 909;
        public const int PLAYER_CANNT_PASS_STAGE = 910;
        public const int NEW_VERSION = 911;
        public const int PLAYER_MAIL_ATTACHEMENT_NOT_FOUND = 912;
        public const int NO_SUCH_LEVEL = 915;

        public const int SessionExpired = 921;
        public const int InvalidURL = 922;
        
        public const int unkownError = 923;
        public const int pvpError = 924;
        public const int unuseableItem = 925;
		public const int noPower = 926;
		public const int noSoul = 927;
		public const int noItem = 928;
		public const int lockedGuanQia = 929;
		public const int noCount = 930;
		public const int userNameUsed = 931;
		public const int unsupportEnum = 932;
		public const int wrongPwd = 933;
		public const int TongTianError = 934;
		public const int WangZheError = 935;

        public const int InvalidSession = 946;
    }

    /// <summary>
    /// Snapshot of the most recent retryable call, holding enough for Retry to repeat it. usr and
    /// pwd are filled only by Login, and the protobuf types and flags only by Request.
    /// </summary>
    private class LastRec
    {
        public Type requestPBType;
        public Type responsePBType;
        
        public string url; 
        public object request; 
        public object onResponse; 
        public bool showloading; 
        public bool er;
        public bool dr;
        public bool needRetry;
        public bool includeOther;

        public string usr;
        public string pwd;

        public override string ToString()
        {
            return string.Format("LastRec: \nrequestPBType{0}\nresponsePBType{1}\nurl{2}\n", requestPBType, responsePBType, url);
        }
    }

    /// <summary>
    /// Cookie value before a connect succeeds, and again after a connect whose reply fails the IV
    /// check.
    /// </summary>
    private const string noCookie = "null";
    public string serverURL = "http://localhost:8080/zhmjServer/";
    public string zoneTag = string.Empty;

    /// <summary>
    /// Relative URLs. Retry switches on the first two of them to pick the matching path.
    /// </summary>
    private const string connectServer = "firstConnect";
    private const string userLogin = "login";
    private const string userRegister = "register";
    private const string gameSession = "session";

    private static float TIME_OUT_SEC;

    /// <summary>
    /// Reads the timeout in seconds from config once per process; the value is cast to int before
    /// it is stored as float.
    /// </summary>
    static HttpBehaviour()
    {
        var cfg = ResourceManager.instance.LoadConfig();
        TIME_OUT_SEC = (int)cfg["timeout"];
    }

    private string cookie = noCookie;

    private bool isServerConnect = false;
    private byte[] symKey;
    private byte[] symIV;
    private Dictionary<int, HttpResponse> respDict;
    private int nowID = 0;

    private LastRec lastRec;
    private string timeStamp;

    /// <summary>
    /// respDict is created here, so no request may start before Awake. The object also survives
    /// scene loads.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.respDict = new Dictionary<int, HttpResponse>();
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Encodes to Base64 text and returns the UTF-8 bytes of that text, so two input bytes become
    /// four output bytes.
    /// </summary>
    public static byte[] ToBase64Bytes(byte[] bytes)
    {
        return System.Text.Encoding.UTF8.GetBytes(System.Convert.ToBase64String(bytes));
    }
    
    /// <summary>
    /// Extracts the first run of consecutive digits. For example, "HTTP 404 Not Found" gives "404":
    /// the scan starts at index 5 and stops before the space that follows the last 4. A string
    /// without any digit is returned whole.
    /// </summary>
    private string ParseError(string error)
    {
        char[] digits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        int begin = error.IndexOfAny(digits); // Find index of first digit
        if(begin >= 0)
        {
            string digitSubstring = string.Empty;
            
            for(int i = begin; i < error.Length; i++)
            {
                digitSubstring += error[i];
                if(i < (error.Length - 1) && char.IsDigit(error[i + 1]))
                    continue;
                else break;
            }
            return digitSubstring;
        }
        else return error;
    }

    /// <summary>
    /// Outcome of one request as kept in respDict: an error text, or null together with the
    /// deserialized response.
    /// </summary>
    private struct HttpResponse
    {
        public string httpErr;
        public object response;

        public HttpResponse(string httpError, object response)
        {
            this.httpErr = httpError;
            this.response = response;
        }
    }

    /// <summary>
    /// Sends one request and records its outcome. er encrypts the serialized body with erkey and
    /// appends an IV, and dr decrypts the reply with drkey. includeOther adds the cookie and the
    /// Base64 key and IV as headers. The outcome goes both to respDict and to onResponse, so a
    /// caller that passes a null onResponse reads it afterwards with GetResponse.
    /// </summary>
    private IEnumerator DoRequest<RequestT, ResponseT>(string url, RequestT request, bool er, byte[] erkey, byte[] eriv, bool dr, byte[] drkey, byte[] driv, OnServerResponse<ResponseT> onResponse, System.Action<float> progress, bool showLoading = true, bool retry = true, bool includeOther = false, bool isRetrying = false)
    {
        Dictionary<string, string> headers = null;
        if (includeOther)
        {
            headers = new Dictionary<string, string>(2);
            headers["Cookie"] = cookie;
            headers["RandomKey"] = Convert.ToBase64String(erkey);
            headers["RandomIV"] = Convert.ToBase64String(eriv);
        }
        AbstractWWWAdapter www = null;
        // Takes the current nowID and then advances it, so a caller that called GenRequestID just
        // before starting this coroutine got the same number. Example: with nowID at 5, both the
        // caller and this request get 5, and nowID is left at 6.
        int requestID = GenRequestID();
        nowID++;
        // success and timeoutAct close this message with MSG_HAVE_LOADED under the same ID.
        if (showLoading)
        {
            MsgCenterT<int>.instance.Broadcast(EventId.MSG_BEGIN_LOADING, requestID);
        }
        Exception ex = null;
        Action success = () =>
        {
            if (showLoading)
            {
                MsgCenterT<int>.instance.Broadcast(EventId.MSG_HAVE_LOADED, requestID);
            }
        };
        Action timeoutAct = () =>
        {
            Debug.Log("http request timeout");
            if (showLoading)
            {
                MsgCenterT<int>.instance.Broadcast(EventId.MSG_HAVE_LOADED, requestID);
            }
            MsgCenterT<int>.instance.Broadcast(EventId.MSG_TIME_OUT, ExceptionConst.ID_SERVER_FAILED);//timeout: 900
        };
        try
        {
            byte[] reqDataBytes;
            if (typeof(RequestT) == typeof(NoPBRequest))
            {
                reqDataBytes = null;
            }
            else
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    Serializer.Serialize(ms, request);
                    reqDataBytes = ms.ToArray();
                }
                if (er)
                {
                    reqDataBytes = XXTEA.Encrypt(reqDataBytes, erkey);
                    // The IV goes after the ciphertext: eriv on a first attempt, the session symIV
                    // on a retry.
                    if (!isRetrying)
                    {
                        Debug.Log("depth1: " + reqDataBytes.Length);
                        reqDataBytes = LocalUtils.Utils.Concat(reqDataBytes, eriv);
                    }
                    else
                    {
                        reqDataBytes = LocalUtils.Utils.Concat(reqDataBytes, symIV);
                    }
                }
            }

            www = WWWAdapter.Create(url + "?timestamp=" + timeStamp, reqDataBytes, headers, isRetrying);
        }
        catch (Exception e)
        {
            // A failure while serializing, encrypting or creating the request is recorded here and
            // reported through LoadingHint below, with no network call.
            this.respDict[requestID] = new HttpResponse(e.Message, default(ResponseT));
            ex = e;
        }

        string httpError = null;
        if (www == null)
        {
            httpError = LoadingHint.GetMessage(ex);
            success();
            if (onResponse != null)
            {
                onResponse(httpError, default(ResponseT));
            }
            yield break;
        }

        try
        {
            yield return StartCoroutine(www.Run(TIME_OUT_SEC, timeoutAct, progress));

            httpError = LoadingHint.GetMessage(www);
            success();
            if (httpError != null)
            {
                Debug.Log("http err " + httpError);
                this.respDict[requestID] = new HttpResponse(httpError, default(ResponseT));
                // a time-out of a request that Retry repeats is answered by the retry dialog
                if (onResponse != null && !(www.isTimeout && retry))
                {
                    onResponse(httpError, default(ResponseT));
                }
            }
            else
            {
                byte[] dataBytes = www.bytes;
                Stream s;
                if (dr)
                {
                    byte[] decodeBytes = XXTEA.Decrypt(dataBytes, drkey);
                    s = new MemoryStream(decodeBytes);
                }
                else
                {
                    s = new MemoryStream(dataBytes);
                }

                // Nothing marks a reply with no body to parse; the stored response is then the
                // default value.
                if (typeof(ResponseT) == typeof(Nothing))
                {
                    this.respDict[requestID] = new HttpResponse(null, default(ResponseT));
                }
                else
                {
                    var response = Serializer.Deserialize<ResponseT>(s);
                    this.respDict[requestID] = new HttpResponse(null, response);
                }

                if (onResponse != null)
                {
                    onResponse(httpError, (ResponseT)this.respDict[requestID].response);
                }
            }
        }
        finally
        {
            //dispose
            www.Dispose();
            // Runs after the reply is handled or an exception propagates; a full garbage
            // collection is forced after each request.
            System.GC.Collect();
        }
    }

    /// <summary>
    /// MD5 over the UTF-8 bytes of the identifier plus a fixed salt, followed by the IV bytes. The
    /// resulting 16 bytes serve as the XXTEA key for the inner block in DoConnectServer.
    /// </summary>
    private byte[] GenCertif(string identifier, byte[] iv)
    {
        string certifStr = identifier + "CERT_SALT_PLACEHOLDER";
        MD5 c = MD5.Create();
        return c.ComputeHash(LocalUtils.Utils.Concat(System.Text.Encoding.UTF8.GetBytes(certifStr), iv));
    }

    private static byte[] NewRandomBytes(int count)
    {
        byte[] bytes = new byte[count];
        new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(bytes);
        return bytes;
    }

    /// <summary>
    /// A new random 16-byte key and IV are made on every call. The key travels only inside
    /// loginEncode, encrypted with the certificate derived from the device ID and the IV, while the
    /// IV travels in plain text in loginReq. The outer request is encrypted with a default key and
    /// IV hashed from fixed strings, and the reply is decrypted with the new key.
    /// </summary>
    private IEnumerator DoConnectServer(OnServerResponse<ConnectServer> onResponse)
    {
        isServerConnect = false;

        LoginRequestEncode loginEncode = new LoginRequestEncode();
        LoginRequest loginReq = new LoginRequest();
        loginReq.uniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        // An empty device ID is replaced so the certificate still has an identifier.
        if (string.IsNullOrEmpty(loginReq.uniqueIdentifier))
        {
            loginReq.uniqueIdentifier = "nullDeviceUniqueIdentifier";
        }
        MD5 md5 = MD5.Create();
        symKey = NewRandomBytes(16);
        symIV = NewRandomBytes(16);
        loginEncode.certificate = GenCertif(loginReq.uniqueIdentifier, symIV);
        loginEncode.randomBytes = symKey;
        loginReq.randomBytes = symIV;

        using (MemoryStream ms = new MemoryStream())
        {
            Serializer.Serialize(ms, loginEncode);
            byte[] raw = ms.ToArray();
            loginReq.encodeBytes = XXTEA.Encrypt(raw, loginEncode.certificate);
            var defKey = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("DEFAULT_KEY_PLACEHOLDER"));
            var defIV = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("DEFAULT_IV_PLACEHOLDER"));
            // Taken before DoRequest takes its own ID, so the two are equal; reordering these
            // steps would make GetResponse miss the entry.
            int reqId = GenRequestID();
            yield return StartCoroutine(DoRequest<LoginRequest, LoginResponse>(connectServer, loginReq, true, defKey, defIV, true, symKey, symIV, null, null, true, true));
            string httpErr;
            LoginResponse loginResp;
            GetResponse<LoginResponse>(reqId, out httpErr, out loginResp);
            if (httpErr == null && loginResp != null)
            {
                // The server must echo the IV it received; any other reply leaves the client
                // unconnected and without a cookie.
                if (LocalUtils.Utils.Equals(loginReq.randomBytes, loginResp.randomBytes))
                {
                    this.cookie = loginResp.sessionId;
                    this.isServerConnect = true;
                }
                else
                {
                    this.cookie = noCookie;
                }
            }
            
            // An HTTP error is passed on as it is, while a reply without an error that failed the
            // check reports 901.
            if (!String.IsNullOrEmpty(httpErr) || !this.isServerConnect)
            {
                onResponse(httpErr ?? ExceptionConst.CLIENT_LOGIN_ERR.ToString(), default(ConnectServer));
            }
            else
            {
                onResponse(httpErr, loginResp.config);
                
            }
        }
    }

    /// <summary>
    /// Sends the user name and password under the session key, so ConnectServer must have succeeded
    /// first. The password is sent as the UTF-8 bytes of its Base64 text; for example, "ab" becomes
    /// the four bytes of "YWI=".
    /// </summary>
    private IEnumerator DoLogin(string usr, string pwd, OnServerResponse<UserLoginResponse> onResponse)
    {
        UserLoginRequest request = new UserLoginRequest();
        request.usr = usr;
        request.pwd = HttpBehaviour.ToBase64Bytes(System.Text.Encoding.UTF8.GetBytes(pwd));
        int reqId = GenRequestID();

        // onResponse is not passed down. The result is read back by ID and handed over whether or
        // not the request failed.
        yield return StartCoroutine(DoRequest<UserLoginRequest, UserLoginResponse>(userLogin, request, true, symKey, symIV, true, symKey, symIV, null, null, true, false));
        string httpErr;
        UserLoginResponse ans;
        GetResponse<UserLoginResponse>(reqId, out httpErr, out ans);
        onResponse(httpErr, ans);
    }

    /// <summary>
    /// Repeats the call stored in lastRec and does nothing if none was recorded. Request is reached
    /// by reflection with isRetrying set, which appends symIV instead of eriv. Since retry is
    /// passed as true again, lastRec is replaced by an equal record.
    /// </summary>
    public void Retry()
    {
        if (lastRec != null)
        {
            switch (lastRec.url)
            {
                case connectServer:
                    ConnectServer((OnServerResponse<ConnectServer>)lastRec.onResponse);
                    break;
                case userLogin:
                    Login(lastRec.usr, lastRec.pwd, (OnServerResponse<UserLoginResponse>)lastRec.onResponse);
                    break;
                default:
                    var m = GetType().GetMethod("Request");
                    m.MakeGenericMethod(lastRec.requestPBType, lastRec.responsePBType).Invoke(this, new[] { lastRec.url, lastRec.request, lastRec.onResponse, lastRec.er, lastRec.dr, lastRec.showloading, lastRec.needRetry, lastRec.includeOther, true });
                    break;
            }
        }
    }

    /// <summary>
    /// Logs and sends nothing when onResponse is null. Only calls with retry set overwrite lastRec,
    /// so a non-retryable call leaves the previous call retryable. Both directions use the session
    /// key and IV.
    /// </summary>
    public void Request<RequestT, ResponseT>(string url, RequestT request, OnServerResponse<ResponseT> onResponse, bool er = true, bool dr = true, bool showLoading = true, bool retry = true, bool includeOther = false, bool isRetrying = false)
    {
        if (onResponse == null)
        {
            Debug.LogError("Delegate 'onResponse' can't be null");
        }
        else
        {
            if (retry)
            {
                lastRec = new LastRec();
                lastRec.url = url;
                lastRec.request = request;
                lastRec.onResponse = onResponse;
                lastRec.requestPBType = typeof(RequestT);
                lastRec.responsePBType = typeof(ResponseT);
                lastRec.showloading = showLoading;
                lastRec.er = er;
                lastRec.dr = dr;
                lastRec.needRetry = retry;
                lastRec.includeOther = includeOther;
            }
            StartCoroutine(DoRequest(url, request, er, symKey, symIV, dr, symKey, symIV, onResponse, null, showLoading, retry, includeOther, isRetrying));
        }
    }

    /// <summary>
    /// Becomes the call that Retry repeats, even before the handshake completes.
    /// </summary>
    public void ConnectServer(OnServerResponse<ConnectServer> onResponse)
    {
        if (onResponse == null)
        {
            Debug.LogError("Delegate 'onResponse' can't be null");
        }
        else
        {
            lastRec = new LastRec();
            lastRec.url = HttpBehaviour.connectServer;
            lastRec.onResponse = onResponse;
            StartCoroutine(DoConnectServer(onResponse));
        }
    }

    /// <summary>
    /// Keeps the user name and password in lastRec so Retry can send them again.
    /// </summary>
    public void Login(string usr, string pwd, OnServerResponse<UserLoginResponse> onResponse)
    {
        if (onResponse == null)
        {
            Debug.LogError("Delegate 'onResponse' can't be null");
        }
        else
        {
            lastRec = new LastRec();
            lastRec.url = HttpBehaviour.userLogin;
            lastRec.usr = usr;
            lastRec.pwd = pwd;
            lastRec.onResponse = onResponse;
            StartCoroutine(DoLogin(usr, pwd, onResponse));
        }
    }

    /// <summary>
    /// Each ID can be read only once, because its entry is removed. A missing ID logs an error and
    /// yields a null error with a default response.
    /// </summary>
    private void GetResponse<ResponseT>(int requestID, out string httpErr, out ResponseT response)
    {
        HttpResponse resp;
        if (!respDict.TryGetValue(requestID, out resp))
        {
            Debug.LogError("no response of type " + typeof(ResponseT).Name + ", ID " + requestID);
            httpErr = null;
            response = default(ResponseT);
            return;
        }
        respDict.Remove(requestID);
        httpErr = resp.httpErr;
        response = (ResponseT)resp.response;
    }

    /// <summary>
    /// Returns without advancing; DoRequest increments nowID after taking its ID.
    /// </summary>
    private int GenRequestID()
    {
        return nowID;
    }

    public bool IsServerConnect
    {
        get
        {
            return this.isServerConnect;
        }
    }
}

/// <summary>
/// Marker type for which DoRequest sends no body.
/// </summary>
public class NoPBRequest
{ }
