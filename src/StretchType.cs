/// <summary>
/// Four stretch modes, from stretch_all as 0 to Stretch_sameScale as 3.
/// </summary>
public enum StretchType
{
	stretch_all,
	stretch_horz,
	stretch_vert,
	Stretch_sameScale
}
