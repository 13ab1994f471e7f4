namespace SolneLia.Utilities.Silverlight
{
  /// <summary>
  /// Provides the MD5 algorithm through the MD5 base class.
  /// </summary>
  public class MD5CryptoServiceProvider : MD5
  {
  }
}
