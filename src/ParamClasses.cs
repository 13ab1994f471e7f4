/*
 * Protobuf-net message contracts. The ProtoMember numbers, not the field names, fix the wire
 * format, so changing a number breaks messages already encoded with it.
 */
using System.Collections.Generic;
using ProtoBuf;


/// <summary>
/// Wraps a raw byte array as field 1.
/// </summary>
[ProtoContract]
public class ByteRequest
{
    [ProtoMember(1, IsRequired = true)]
    public byte[] bytes;

    public ByteRequest(byte[] bytes)
    {
        this.bytes = bytes;
    }
}

[ProtoContract]
public class ServerAccept
{
    [ProtoMember(1, IsRequired = true)]
    public string accStr;
}

[ProtoContract]
public class ServerAccept2
{
    [ProtoMember(1, IsRequired = true)]
    public string accStr1;
    [ProtoMember(2, IsRequired = true)]
    public string accStr2;
}

[ProtoContract]
public class ServerAccept3
{
    [ProtoMember(1, IsRequired = true)]
    public string accStr1;
    [ProtoMember(2, IsRequired = true)]
    public string accStr2;
    [ProtoMember(3, IsRequired = true)]
    public string accStr3;
}


/// <summary>
/// Handshake reply. randomBytes must equal the IV the client sent, and config is passed on to the
/// ConnectServer callback.
/// </summary>
[ProtoContract]
public class LoginResponse
{
    [ProtoMember(1, IsRequired = true)]
    public string sessionId;
    [ProtoMember(2, IsRequired = true)]
    public byte[] randomBytes;
    [ProtoMember(3, IsRequired = true)]
    public ConnectServer config;
}

/// <summary>
/// pwd holds the UTF-8 bytes of the password's Base64 text, as DoLogin fills it.
/// </summary>
[ProtoContract]
public class UserLoginRequest
{
    [ProtoMember(1, IsRequired = true)]
    public string usr;
    [ProtoMember(2, IsRequired = true)]
    public byte[] pwd;
}

[ProtoContract]
public class ZoneStatus
{
    [ProtoMember(1, IsRequired = true)]
    public string name;
    [ProtoMember(2, IsRequired = true)]
    public string chName;
    [ProtoMember(3, IsRequired = true)]
    public int status;
    [ProtoMember(4, IsRequired = true)]
    public int zoneId;

}

/// <summary>
/// Login reply, read back by DoLogin and passed to its callback unchanged.
/// </summary>
[ProtoContract]
public class UserLoginResponse
{
    [ProtoMember(1, IsRequired = true)]
    public List<ZoneStatus> zones = new List<ZoneStatus>();
    [ProtoMember(2, IsRequired = true)]
    public string playerId;
    [ProtoMember(3, IsRequired = true)]
    public string ip;
}
[ProtoContract]
public class RegisterRequest
{

    [ProtoMember(1, IsRequired = true)]
    public string account { get; set; }

    [ProtoMember(2, IsRequired = true)]
    public byte[] pwd { get; set; }

}

/// <summary>
/// Delivered inside LoginResponse as field 3.
/// </summary>
[ProtoContract]
public class ConnectServer
{
    [ProtoMember(1, IsRequired = true)]
    public string notice;

    [ProtoMember(2, IsRequired = true)]
    public string activity;

    [ProtoMember(3, IsRequired = true)]
    public bool isTest;
}
