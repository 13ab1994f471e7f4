/// <summary>
/// Lists three action modes, Single, Rand and SeqLoop, valued 0 to 2.
/// </summary>
public enum ActionType
{
	Single,
	Rand,
	SeqLoop
}
