/// <summary>
/// Seven resource categories, from Resource_General as 0 to Resource_Lightmap as 6.
/// </summary>
public enum ResourceType
{
	Resource_General,
	Resource_Bundle,
	Resource_Language,
	Resource_ResTable,
	Resource_Code,
	Resource_Config,
	Resource_Lightmap
}
