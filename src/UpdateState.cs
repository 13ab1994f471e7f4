public enum UpdateState
{
	CheckResource,
	Update,
	unZip,
	Decompress = unZip
}
