// Stands in for CLZF2 (LZF compression of save files): hands the work on to System.IO.Compression's Deflate.
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
	public static byte[] Compress(byte[] data)
	{
		MemoryStream output = new MemoryStream();
		using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
			deflate.Write(data, 0, data.Length);
		return output.ToArray();
	}

	public static byte[] Decompress(byte[] data)
	{
		MemoryStream output = new MemoryStream();
		using (DeflateStream deflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
			deflate.CopyTo(output);
		return output.ToArray();
	}
}
