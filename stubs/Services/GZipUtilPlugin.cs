/*
 * Stand-in for the game's native gzip plugin, handing the work to System.IO.Compression.
 */
using System.IO;
using System.IO.Compression;

public class GZipUtilPlugin {

	public static byte[] Uncompress(byte[] bytes) {
		using (var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress)) {
			var output = new MemoryStream();
			gzip.CopyTo(output);
			return output.ToArray();
		}
	}
}
