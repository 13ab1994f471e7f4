/*
 * Protobuf-net contract of two required integers: status (field 1) and userId (field 2).
 */
using ProtoBuf;

[ProtoContract]
public class ZhmjPLayerZoneLoginResponse
{
    [ProtoMember(1, IsRequired = true)]
    public int status { get; set; }

    [ProtoMember(2, IsRequired = true)]
    public int userId { get; set; }
}
