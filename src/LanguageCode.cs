/// <summary>
/// Three language codes, hans 0, hant 1 and unknown 2.
/// </summary>
public enum LanguageCode
{
	hans,
	hant,
	unknown
}
