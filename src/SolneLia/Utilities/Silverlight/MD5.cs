namespace SolneLia.Utilities.Silverlight
{
  /// <summary>
  /// MD5 hashing for the client; the work is done by the framework's MD5.
  /// </summary>
  public abstract class MD5
  {
    public static MD5 Create()
    {
      return new MD5CryptoServiceProvider();
    }

    public byte[] ComputeHash(byte[] buffer)
    {
      return System.Security.Cryptography.MD5.HashData(buffer);
    }
  }
}
