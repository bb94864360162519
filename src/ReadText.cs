/*
 * Reads text resources and turns strings into CLZF2-compressed UTF-8 bytes and back;
 * DecompressString reverses CompressString.
 */
using UnityEngine;
using System.Text;
public class ReadText
{
    public ReadText()
    {
    }

    public static string Read(string path)
    {
        // A missing asset, or one that is not a TextAsset, leaves text null, so the next line
        // throws.
        TextAsset text = Resources.Load(path) as TextAsset;
        string fileread = text.ToString();
        return fileread;
    }

    public static string DecompressString(byte[] compressedData)
    {
        // Both null and empty input give null, not an empty string.
        if (compressedData == null)
            return (null);

        if (compressedData.Length == 0)
            return (null);

        byte[] decompressedBytes = CLZF2.Decompress(compressedData);

        return Encoding.UTF8.GetString(decompressedBytes, 0, decompressedBytes.Length);
    }

    static public byte[] CompressString(string str)
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
        byte[] compressed = CLZF2.Compress(bytes);
        return compressed;
    }


}
