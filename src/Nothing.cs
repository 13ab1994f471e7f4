/// <summary>
/// Response type of a request whose answer has no body.
/// </summary>
public class Nothing
{
}
