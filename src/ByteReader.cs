/*
 * Reads UTF-8 text from a byte array or TextAsset one line at a time and parses key=value lines
 * into a dictionary. ReadLine and ReadDictionary share one read offset, so each call continues
 * from where the last one stopped.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// BetterList'ified version of the System.IO.BinaryReader -- a binary data reader.
/// </summary>

public class ByteReader
{
	byte[] mBuffer;
    /// <summary>
    /// Index of the next unread byte; it only moves forward.
    /// </summary>
    int mOffset = 0;

	public ByteReader(byte[] bytes) { mBuffer = bytes; }
    public ByteReader(TextAsset asset) { mBuffer = asset.bytes; }


    /// <summary>
    /// Whether there is more data left in the tank.
    /// </summary>

    public bool canRead { get { return (mBuffer != null && mOffset < mBuffer.Length); } }


    #region Private Functions

    /// <summary>
    /// Converts the bytes into a string using UTF8 encoding.
    /// </summary>

    static string ReadLine (byte[] buffer, int start, int count)
	{
        return System.Text.Encoding.UTF8.GetString(buffer, start, count);
    }


	/// <summary>
	/// Skips leading bytes below 32 (line breaks, tabs and other control bytes, but not spaces),
	/// then returns the text up to the next '\n' or '\r', or to the end of the buffer. Returns null
	/// once only such bytes remain. Example: "ab\ncd" yields "ab", then "cd", then null.
	/// </summary>
	public string ReadLine ()
	{
		int max = mBuffer.Length;

        // Skip empty space
        while (mOffset < max && mBuffer[mOffset] < 32) ++mOffset;

        int end = mOffset;

        if (end < max)
        {
			for(;;)
			{
				if (end < max)
				{
					int c = mBuffer[end++];

					if (c != '\n' && c != '\r') continue;
				}
				else ++end;

				// end is one past the terminator, or one past the buffer end at end of data, so
				// end - mOffset - 1 excludes it in both cases; in a \r\n pair the \n is skipped by
				// the next call.
				string line = ReadLine(mBuffer, mOffset, end - mOffset - 1);
				mOffset = end;
				return line;
			}
        }
        mOffset = max;
        return null;
    }

    /// <summary>
    /// Reads key = value pairs, one per line.
    /// </summary>

    public Dictionary<string, string> ReadDictionary ()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		char[] eq = new char[]{'='};

        while (canRead)
        {
            string line = ReadLine();
            if (line == null) break;

			// Ignore comments
			if (line.StartsWith("//")) continue;
            
			// Split the line by =
			string[] split = line.Split(eq, 2, System.StringSplitOptions.RemoveEmptyEntries);
            
			// The split keeps everything after the first '=' together and drops empty pieces, so
			// lines without '=', with an empty key or with an empty value are ignored. A '//'
			// counts as a comment only at the very start of the line, so leading spaces stop it
			// from counting.
			if (split.Length == 2)
            {
                string key  = split[0].Trim();
                // Literal backslash-n sequences become real newlines; a repeated key keeps its
                // last value.
                string val  = split[1].Trim().Replace("\\n", "\n");
                dict[key] = val;
            }
        }
		return dict;
    }
    #endregion
}
