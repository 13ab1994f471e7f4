/// <summary>
/// Lightmap time choices Day, Night and None, valued 0 to 2.
/// </summary>
public enum LightmapTime
{
	Day,
	Night,
	None
}
