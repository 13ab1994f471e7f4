/*
 * Protobuf struct of an identifier string and two byte arrays, each required, tagged 1 to 3.
 */
using ProtoBuf;

[ProtoContract]
public struct LoginRequest
{
	[ProtoMember(1, IsRequired = true)]
	public string uniqueIdentifier;

	[ProtoMember(2, IsRequired = true)]
	public byte[] randomBytes;

	[ProtoMember(3, IsRequired = true)]
	public byte[] encodeBytes;
}
