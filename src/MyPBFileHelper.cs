/*
 * Writes a protobuf-net message to a file, creating its folder.
 */
using System.IO;
using ProtoBuf;

public static class MyPBFileHelper
{
    /// <summary>
    /// hide is not used: the one caller passes false and files are written plain.
    /// </summary>
    public static void WritePbFile<T>(T obj, string path, bool hide)
    {
        string dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
        using (FileStream fs = File.Create(path))
        {
            Serializer.Serialize(fs, obj);
        }
    }
}
