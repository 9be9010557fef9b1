/*
 * Stand-in for the game engine's media types: Sprite, SpriteRenderer, Texture2D (PNG work handed to
 * the BigGustave package) and WWW (a real HTTP GET in the background). Nothing is rendered, so a
 * screen read gives a blank frame.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using BigGustave;

namespace UnityEngine {

	public class Sprite : Object {
		public Rect rect { get; set; }
	}

	public class SpriteRenderer : Component {
		public Color color { get; set; } = Color.white;
	}

	public enum TextureFormat {
		RGB24 = 3,
	}

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture {
		// The decoded image; null while the texture holds a blank (black) frame.
		private Png png;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
			this.width = width;
			this.height = height;
		}

		// The bytes of a PNG, or a small placeholder when they are no image, as the engine gives.
		internal static Texture2D Decode(byte[] bytes) {
			try {
				var png = Png.Open(new MemoryStream(bytes));
				return new Texture2D(png.Width, png.Height, TextureFormat.RGB24, false) { png = png };
			} catch (Exception) {
				return new Texture2D(8, 8, TextureFormat.RGB24, false);
			}
		}

		public void ReadPixels(Rect source, int destX, int destY) {
			png = null;
		}

		public void Apply() { }

		public byte[] EncodeToPNG() {
			var builder = png != null ? PngBuilder.FromPng(png) : PngBuilder.Create(width, height, false);
			var stream = new MemoryStream();
			builder.Save(stream);
			return stream.ToArray();
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable {
		private static readonly HttpClient client = new HttpClient();
		private readonly Task<byte[]> request;

		public WWW(string url) {
			request = client.GetByteArrayAsync(mapHost(url));
		}

		// URL_HOST_MAP ("host=base,host2=base2") sends a listed host's URLs to its base instead.
		private static string mapHost(string url) {
			var uri = new Uri(url);
			foreach (var entry in (Environment.GetEnvironmentVariable("URL_HOST_MAP") ?? "").Split(',')) {
				var pair = entry.Split('=', 2);
				if (pair.Length == 2 && pair[0].Trim() == uri.Host) {
					return pair[1].Trim().TrimEnd('/') + uri.PathAndQuery;
				}
			}
			return url;
		}

		public bool isDone { get { return request.IsCompleted; } }

		public override bool keepWaiting { get { return !isDone; } }

		public string error {
			get { return request.IsFaulted ? request.Exception.InnerException.Message : request.IsCanceled ? "timed out" : null; }
		}

		public byte[] bytes {
			get { return request.IsCompletedSuccessfully ? request.Result : new byte[0]; }
		}

		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture { get { return Texture2D.Decode(bytes); } }

		// The request holds no native memory here.
		public void Dispose() { }
	}
}
