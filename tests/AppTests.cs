/*
 * Tests start-up, saved data, downloads, the board capture and a few UI components, driving the
 * engine loop frame by frame through the GameTest helpers. Disk state is checked through Reread,
 * which reads from a copy of the data folder, so an assertion can tell values written to files
 * from values only set in memory. Network tests run a loopback Server and point the app at it
 * through the URL_HOST_MAP variable, then call RunUntil, which pumps frames with short real sleeps
 * so HTTP replies can arrive. Tests that start downloads first call StopDownloads so leftover
 * DataDownload objects do not add requests to the new server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Start-up, saved data, downloads, capture and the small UI helpers.</summary>
public class AppTests : GameTest
{
	/// <summary>Reads through a fresh store: the data folder's files copied to a new folder.</summary>
	static T Reread<T>(Func<T> read)
	{
		// Only the top-level files are copied; subfolders of the data folder are not seen by the
		// read.
		var home = Application.persistentDataPath;
		var copy = Directory.CreateTempSubdirectory("game-test").FullName;
		foreach (var file in Directory.GetFiles(home)) File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
		// Reads inside read() now resolve paths under the copy, so they see only what has already
		// been written to disk.
		Application.persistentDataPath = copy;
		// The finally puts the real folder back even when read throws, so later steps and tests
		// use the original store.
		try { return read(); } finally { Application.persistentDataPath = home; }
	}

	/// <summary>Runs frames until done, at most 2000 frames or 10 s of real time (HTTP is real).</summary>
	static void RunUntil(Func<bool> done)
	{
		var watch = Stopwatch.StartNew();
		// Any of the three limits ends the loop without failing; each caller asserts the state it
		// waited for afterwards.
		for (var i = 0; i < 2000 && watch.Elapsed.TotalSeconds < 10 && !done(); i++) {
			EngineLoop.Frame();
			// The real sleep gives the server thread and the HTTP request time to make progress
			// between frames.
			Thread.Sleep(5);
		}
	}

	static void StopDownloads()
	{
		foreach (var d in UnityEngine.Object.FindObjectsOfType<DataDownload>()) UnityEngine.Object.Destroy(d.gameObject);
		// Destroy takes effect at the end of a frame, so one frame runs before a new server starts
		// counting requests.
		EngineLoop.Frame();
	}

	/// <summary>HTTP on loopback: the n-th request (from 0) for a path is answered answer(n, path), or 500 when null.</summary>
	sealed class Server : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly List<string> Paths = new List<string>();
		public readonly string Url;

		/// <summary>
		/// This overload ignores the path and sends answer(n) as UTF-8.
		/// </summary>
		public Server(Func<int, string> answer) : this((n, path) => Encoding.UTF8.GetBytes(answer(n))) { }

		public Server(Func<int, string, byte[]> answer)
		{
			// Binding to port 0 lets the OS pick a free port; the probe is stopped at once so
			// HttpListener can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Url);
			listener.Start();
			Task.Run(() => {
				try {
					while (true) {
						// GetContext blocks until a request arrives; once Dispose closes the
						// listener it throws, and the empty catch ends the loop.
						var context = listener.GetContext();
						int n;
						var path = context.Request.Url.PathAndQuery;
						// n is the count of all earlier requests to this server, whatever their
						// path, so the first request is 0 and the second 1; the lock guards Paths
						// against reads from the test thread.
						lock (Paths) { n = Paths.Count; Paths.Add(path); }
						var body = answer(n, path);
						// A null answer gives status 500 with an empty body.
						if (body == null) context.Response.StatusCode = 500;
						else context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					}
				} catch (Exception) { }
			});
		}

		public string[] Requests { get { lock (Paths) return Paths.ToArray(); } }

		public void Dispose() { listener.Close(); }
	}

	[Fact]
	public void BootUnpacksStageDataAndStartsOnce()
	{
		// Boot has already unpacked the stage tables: 4 modes, each with 5 levels of exactly 100
		// stages.
		var stages = Reread(() => DataSerializer.GetData<Dictionary<int, Dictionary<int, List<StageData>>>>(DataKeys.StageDataDict.ToString()));
		Assert.Equal(new[] { 1, 2, 3, 4 }, stages.Keys.OrderBy(k => k));
		Assert.All(stages.Values, levels => {
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, levels.Keys.OrderBy(k => k));
			Assert.All(levels.Values, list => Assert.Equal(100, list.Count));
		});
		// The launch counter is read from disk; it is 1 after the boot that ran before this test.
		Func<int> launches = () => Reread(() => DataSerializer.GetData<int>(DataKeys.NotificationLaunchCount.ToString()));
		Assert.Equal(1, launches());

		// The file time is kept to show at the end that the later Initialize calls do not rewrite
		// the stage data.
		var stamp = File.GetLastWriteTimeUtc(DataSerializer.GetFilePath(DataKeys.StageDataDict.ToString()));
		var bundled = Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("properties").text);
		// A 4x2 image with the pixel at (3,1) set to 200,10,30, checked after the download below.
		var image = BigGustave.PngBuilder.Create(4, 2, false).SetPixel(200, 10, 30, 3, 1).Save();
		var shares = 0;
		Func<string, bool> shared = p => p.StartsWith("/unblock/share.png");
		StopDownloads();
		// The first share request is answered 500 and every later one with the image; all other
		// paths get the bundled properties.
		using (var server = new Server((n, path) => !shared(path) ? bundled : shares++ == 0 ? null : image)) {
			Environment.SetEnvironmentVariable("URL_HOST_MAP", "cdn.example=" + server.Url);
			AppInitializer.Initialize();
			var frames = 0;
			// The && short-circuits, so frames only counts once a share request has been seen; 21
			// more frames then let the failed reply be handled.
			RunUntil(() => server.Requests.Any(shared) && ++frames > 20);
			// A 500 reply leaves no share file behind.
			Assert.False(File.Exists(Properties.ShareImageFilePath));
			// A second Initialize asks for the share image again; this time the server sends the
			// PNG.
			AppInitializer.Initialize();
			RunUntil(() => File.Exists(Properties.ShareImageFilePath) && UnityEngine.Object.FindObjectsOfType<DataDownload>().Length == 0);
			var share = BigGustave.Png.Open(File.ReadAllBytes(Properties.ShareImageFilePath));
			var pixel = share.GetPixel(3, 1);
			Assert.Equal((4, 2, 200, 10, 30), (share.Width, share.Height, pixel.R, pixel.G, pixel.B));
			// A third Initialize must not add a second AppInitializer nor fetch the image again,
			// as the share count of 2 below shows.
			AppInitializer.Initialize();
			RunUntil(() => UnityEngine.Object.FindObjectsOfType<DataDownload>().Length == 0);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<AppInitializer>());
			Assert.Contains(server.Requests, p => p.StartsWith("/unblock/properties.json"));
			Assert.Equal(2, server.Requests.Count(shared));
		}
		// 4 launches: the boot plus the three Initialize calls.
		Assert.Equal(4, launches());
		Assert.Equal(stamp, File.GetLastWriteTimeUtc(DataSerializer.GetFilePath(DataKeys.StageDataDict.ToString())));
	}

	[Fact]
	public void SavesPendingDataOnPauseAndQuit()
	{
		// 7 is the default returned while nothing for t1 is on disk.
		Func<int> saved = () => Reread(() => DataSerializer.GetData("t1", 7));
		Assert.False(DataSerializer.ExistsData("t1"));
		Assert.Equal(7, saved());
		// The false argument keeps the value in memory only: ExistsData sees it, the copy of the
		// files still gives 7.
		DataSerializer.SetData("t1", 1, false);
		Assert.True(DataSerializer.ExistsData("t1"));
		Assert.Equal(7, saved());
		// Pausing writes pending values to disk.
		Play("pause");
		Assert.Equal(1, saved());
		DataSerializer.SetData("t1", 2, false);
		// Quitting also writes pending values, here the 2 set after the pause.
		EngineLoop.SendToAll("OnApplicationQuit");
		Assert.Equal(2, saved());
	}

	[Fact]
	public void DataUtilsKeepsValuesByKeyPath()
	{
		var key = DataKeys.BestMoveCountDict.ToString();
		var mode = StageParam.ModeValue.Expert;
		var level = StageParam.LevelValue.Level_2;
		Assert.False(DataUtils.ExistsData(key));
		// Values nest under mode, level and stage; a path with nothing stored gives default(int),
		// 0.
		Assert.Equal(0, DataUtils.GetData<int>(key, mode, level, 5));
		DataUtils.SetData(key, 12, mode, level, 5);
		DataUtils.SetData(key, 9, mode, level, 6);
		DataUtils.SetData(key, 3, mode, StageParam.LevelValue.Level_1, 5);
		Assert.Equal(12, DataUtils.GetData<int>(key, mode, level, 5));
		Assert.Equal(9, DataUtils.GetData<int>(key, mode, level, 6));
		Assert.Equal(0, DataUtils.GetData<int>(key, StageParam.ModeValue.Master, level, 5));
		Assert.Equal(0, DataUtils.GetData<int>(key, mode, level, 7));
		Assert.True(DataUtils.ExistsData(key, mode, level, 6));
		// A partial path counts as existing only when something is stored below it; nothing is
		// stored under Level_3.
		Assert.False(DataUtils.ExistsData(key, mode, StageParam.LevelValue.Level_3));
		// Apply writes the values so the reread copy of the folder holds them.
		DataSerializer.Apply();
		Assert.Equal(12, Reread(() => DataUtils.GetData<int>(key, mode, level, 5)));
	}

	[Fact]
	public void DownloadRetriesUntilAccepted()
	{
		var heard = new List<string>();
		var times = new List<float>();
		using (var server = new Server(n => n == 0 ? "bad" : "good")) {
			// The listener returns whether the text is accepted; a false result makes the download
			// try again.
			var download = DataDownload.Create(server.Url + "data.txt").SetLoadListener(text => {
				heard.Add(text);
				times.Add(Time.time);
				return text == "good";
			});
			// download == null uses Unity's overloaded equality, which holds once the component
			// has been destroyed after an accepted reply.
			RunUntil(() => download == null);
			Assert.True(download == null);
			Assert.Equal(new[] { "bad", "good" }, heard);
			// Retries wait at least 2 s of game time between the rejected and the accepted reply.
			Assert.True(times[1] - times[0] >= 2f);
			var requests = server.Requests;
			Assert.Equal(2, requests.Length);
			// The two requests differ in path or query, so the retry is not the same URL as the
			// first attempt.
			Assert.NotEqual(requests[0], requests[1]);
		}
	}

	[Fact]
	public void PropertiesTakeTheFirstValidDownload()
	{
		StopDownloads();
		string during = null;
		using (var server = new Server(n => {
			if (n == 0) return "{ broken";
			// This runs on the server thread while the second request is served, so it records the
			// value before the valid reply is applied.
			during = Properties.GetData<string>("store_url");
			return "{\"store_url\": \"https://remote.example/\"}";
		})) {
			Environment.SetEnvironmentVariable("URL_HOST_MAP", "cdn.example=" + server.Url);
			Properties.LoadData();
			RunUntil(() => UnityEngine.Object.FindObjectsOfType<DataDownload>().Length == 0);
			// The broken first reply left the bundled store_url in place.
			Assert.Equal("https://store.example/apps/unblock", during);
			Assert.Equal("https://remote.example/", Properties.GetData<string>("store_url"));
			Assert.Equal(2, server.Requests.Length);
		}
	}

	/// <summary>Job 17: opening a stage captures the square board area to a PNG, and the capture object goes.</summary>
	[Fact]
	public void GameScreenCapturesTheBoard()
	{
		Assert.False(File.Exists(Properties.ScreenShotImageFilePath));
		Navigate<GameScene>(new StageParam { Mode = StageParam.ModeValue.Expert, Level = StageParam.LevelValue.Level_1, Stage = 1 });
		var shot = BigGustave.Png.Open(File.ReadAllBytes(Properties.ScreenShotImageFilePath));
		// The capture is a square as wide as the screen.
		Assert.Equal((Screen.width, Screen.width), (shot.Width, shot.Height));
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(), b => b.GetType().Name == "ScreenshotBehaviour");
	}

	static GameObject Blank(string name)
	{
		// The tests rely on GetComponent on this object returning a component of the asked type,
		// and use that call to attach SEButton, PressButton, DraggableUI and DebugItem.
		var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("x"));
		go.name = name;
		return go;
	}

	[Fact]
	public void SEButtonPlaysSelectWhileInteractable()
	{
		var go = Blank("se");
		go.GetComponent<SEButton>();
		var button = go.GetComponent<Button>();
		// Counts log lines, so plays from earlier frames are subtracted through before.
		Func<int> plays = () => Log.Count(l => l == "AudioSource: play once Select");
		var before = plays();
		button.onClick.Invoke();
		Assert.Equal(before + 1, plays());
		button.interactable = false;
		// A click while not interactable plays nothing.
		button.onClick.Invoke();
		Assert.Equal(before + 1, plays());
	}

	[Fact]
	public void PressButtonMovesOnlyChildren()
	{
		var go = Blank("press");
		var child = new GameObject("child");
		child.transform.SetParent(go.transform, false);
		var grandchild = new GameObject("grandchild");
		grandchild.transform.SetParent(child.transform, false);
		var press = go.GetComponent<PressButton>();
		// anchoredPosition is the local position, so each value is relative to its own parent.
		Func<float[]> ys = () => new[] { go, child, grandchild }.Select(o => ((RectTransform)o.transform).anchoredPosition.y).ToArray();
		press.OnPointerDown(new PointerEventData());
		// The root stays at 0 while both the child and the grandchild get a local y of -10.
		Assert.Equal(new[] { 0f, -10f, -10f }, ys());
		press.OnPointerUp(new PointerEventData());
		Assert.Equal(new[] { 0f, 0f, 0f }, ys());
		// With the Button not interactable, pointer down moves nothing.
		go.GetComponent<Button>().interactable = false;
		press.OnPointerDown(new PointerEventData());
		Assert.Equal(new[] { 0f, 0f, 0f }, ys());
	}

	[Fact]
	public void DraggableUISendsStepsUnlessLocked()
	{
		var drag = Blank("drag").GetComponent<DraggableUI>();
		var events = new List<string>();
		// Each event is written as kind, from x, ">", to x, "@", start x; for instance a drag from
		// 1 to 5 begun at 1 gives "d1>5@1".
		Action<string, Draggable.DragInfo> add = (kind, i) => events.Add(kind + i.FromPosition.x + ">" + i.ToPosition.x + "@" + i.StartPosition.x);
		drag.OnDragStartObservable.Subscribe(i => add("s", i));
		drag.OnDragObservable.Subscribe(i => add("d", i));
		drag.OnDragEndObservable.Subscribe(i => add("e", i));
		Action<float, float, float, float> gesture = (a, b, c, d) => {
			drag.OnBeginDrag(new PointerEventData { position = new Vector2(a, 0) });
			drag.OnDrag(new PointerEventData { position = new Vector2(b, 0) });
			drag.OnDrag(new PointerEventData { position = new Vector2(c, 0) });
			drag.OnEndDrag(new PointerEventData { position = new Vector2(d, 0) });
		};
		gesture(1, 5, 8, 9);
		// The start event has a to x of 0, each drag step runs from the previous pointer x to the
		// current one, and the end step from the last drag x to the end x.
		Assert.Equal(new[] { "s1>0@1", "d1>5@1", "d5>8@1", "e8>9@1" }, events);
		events.Clear();
		drag.Lock = true;
		gesture(2, 3, 4, 5);
		drag.Lock = false;
		// A drag after unlocking, with no new begin, still sends nothing.
		drag.OnDrag(new PointerEventData { position = new Vector2(6, 0) });
		Assert.Empty(events);
	}

	[Fact]
	public void DebugItemRemovesItsObject()
	{
		var go = Blank("debug");
		go.GetComponent<DebugItem>();
		// One frame is enough for DebugItem to destroy its object.
		EngineLoop.Frame();
		Assert.True(go == null);
	}
}
