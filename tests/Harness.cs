using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game in the stand-in engine as the player does, on a fresh data folder, and drives it
/// with the player's own commands.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly List<string> Log = new List<string>();
	readonly List<string> errors = new List<string>();

	protected GameTest(string scene = "TopScene")
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("AD_VIDEO_RESULT", null);
		// Nothing listens there: the share image and settings downloads fail at once.
		Environment.SetEnvironmentVariable("URL_HOST_MAP", "cdn.example=http://127.0.0.1:9");
		Application.persistentDataPath = Directory.CreateTempSubdirectory("game-test").FullName;
		Application.logMessageReceived += onLog;
		Program.boot(scene);
	}

	public void Dispose()
	{
		Application.logMessageReceived -= onLog;
		EngineLoop.Reset();
		// No exception or error was logged while the game ran.
		Assert.Empty(errors);
	}

	void onLog(string condition, string stackTrace, LogType type)
	{
		Log.Add(condition);
		if (type != LogType.Log) errors.Add(condition + "\n" + stackTrace);
	}

	/// <summary>One player command (click NAME [N], drag X Y DX DY, wait S, pause, resume), then its frames.</summary>
	protected static void Play(string line)
	{
		EngineLoop.Run(Program.command(line.Split(' ')));
	}

	protected static T Navigate<T>(object argument, LoadSceneMode mode = LoadSceneMode.Single) where T : SceneBase
	{
		NavigationService.NavigateAsync(typeof(T).Name, argument, mode).Subscribe();
		EngineLoop.Run(1f);
		return Find<T>();
	}

	protected static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectsOfType<T>().Last();
	}

	protected static string[] Scenes
	{
		get { return Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).ToArray(); }
	}

	/// <summary>A private field, as the scene holds it.</summary>
	protected static T Field<T>(object owner, string name)
	{
		for (var t = owner.GetType(); t != null; t = t.BaseType) {
			var field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (field != null) return (T)field.GetValue(owner);
		}
		throw new MissingFieldException(owner.GetType().Name, name);
	}

	protected static string Text(object owner, string field)
	{
		return Field<UnityEngine.UI.Text>(owner, field).text;
	}

	protected static BlockPresenter Block(int number)
	{
		return UnityEngine.Object.FindObjectsOfType<BlockPresenter>().Single(b => b.Model.Number == number);
	}

	/// <summary>Drags block n by (dx, dy) cells, y up, as a player would.</summary>
	protected static void Drag(int n, float dx, float dy)
	{
		var p = Block(n).transform.position;
		Play(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", p.x, p.y, dx * Cell.Width, dy * Cell.Width));
	}

	/// <summary>Drags a block by whole cells along its axis.</summary>
	protected static void Move(int number, char direction, int length)
	{
		Drag(number, direction == 'r' ? length : direction == 'l' ? -length : 0, direction == 't' ? length : direction == 'b' ? -length : 0);
	}

	/// <summary>Plays the stage's solution, then slides the goal block out.</summary>
	protected static void Solve(StageData stage)
	{
		foreach (var log in stage.MoveLogs) Move(log.BlockNum, log.Direction, log.Length);
		Move(-1, 'r', 6);
		EngineLoop.Run(2f);
	}

	protected static StageData StageOf(StageParam.ModeValue mode, StageParam.LevelValue level, int stage)
	{
		return DataSerializer.GetData<Dictionary<int, Dictionary<int, List<StageData>>>>(DataKeys.StageDataDict.ToString())[(int)mode][(int)level][stage - 1];
	}
}
