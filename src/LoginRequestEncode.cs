/*
 * Protobuf struct of two required byte arrays, tagged 1 and 2.
 */
using ProtoBuf;

[ProtoContract]
public struct LoginRequestEncode
{
	[ProtoMember(1, IsRequired = true)]
	public byte[] certificate;

	[ProtoMember(2, IsRequired = true)]
	public byte[] randomBytes;
}
