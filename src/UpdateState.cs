/// <summary>
/// Three update states, CheckResource as 0, Update as 1 and unZip as 2.
/// </summary>
public enum UpdateState
{
	CheckResource,
	Update,
	unZip
}
