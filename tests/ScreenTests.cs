/*
 * Tests that play the game through its scenes: each one seeds saved progress with DataUtils or
 * DataSerializer, navigates or clicks, then checks on-screen text, active objects, the loaded
 * scene list and the captured log. Every test starts from the base class's boot into TopScene on
 * an empty data folder, so seeded data is the only progress there is. Time moves only through
 * EngineLoop.Run and Frame, so each step is followed by enough simulated seconds for fades, slides
 * and waits to finish before asserting. The last few tests call StageParam, SequenceAction and
 * Fade directly, without scenes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using L = StageParam.LevelValue;
using M = StageParam.ModeValue;
using S = StageParam.StageStatus;

public class ScreenTests : GameTest
{
	/// <summary>
	/// Writes the status for each stage from `from` to `to` inclusive; if from &gt; to, nothing is
	/// written. The default STAR1 counts as one cleared stage worth one star.
	/// </summary>
	static void Star(M mode, L level, int from, int to, S status = S.STAR1)
	{
		for (var i = from; i <= to; i++) DataUtils.SetData(DataKeys.StageStatusDict.ToString(), status, mode, level, i);
	}

	/// <summary>
	/// With these fixed counts the result screen shows "BEST 9/7". BeforeStatus is the status
	/// before this play: OPEN makes it a first clear, a star status makes it a replay.
	/// </summary>
	static StageParam Cleared(M mode, L level, int stage, int stars = 1, S before = S.LOCKED)
	{
		return new StageParam { Mode = mode, Level = level, Stage = stage, MoveCount = 9, MyBestCount = 9, StageBestCount = 7, StarCount = stars, BeforeStatus = before };
	}

	static ResultScene Result(StageParam param)
	{
		// Navigate already runs one second; the extra two let any pop-up scene the result screen
		// opens finish loading before assertions check Scenes.
		var result = Navigate<ResultScene>(param);
		EngineLoop.Run(2f);
		return result;
	}

	/// <summary>
	/// Press and release go straight to the private PointerListener with nothing in between, so
	/// only the offset from (500, 900) to the release point decides whether the panels move.
	/// </summary>
	static void Swipe(TopScene top, float dx, float dy)
	{
		var listener = Field<PointerListener>(top, "pointerListener");
		listener.OnPointerDown(new PointerEventData { position = new Vector2(500, 900) });
		listener.OnPointerUp(new PointerEventData { position = new Vector2(500 + dx, 900 + dy) });
		EngineLoop.Run(0.5f);
	}

	/// <summary>
	/// Find returns the last TopScene found, so after a new navigation this reads the newest
	/// screen's panel.
	/// </summary>
	static int Panel { get { return Find<TopScene>().Model.PanelNumber.Value; } }

	static ModePanelPresenter ModePanel(M mode)
	{
		var panel = Object.Instantiate(Resources.Load<GameObject>("panel")).GetComponent<ModePanelPresenter>();
		panel.transform.SetParent(Find<TopScene>().transform);
		// The private mode field is set right after instantiation and 0.2 s of frames follow, so
		// the panel builds its content for this mode.
		typeof(ModePanelPresenter).GetField("mode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, mode);
		EngineLoop.Run(0.2f);
		return panel;
	}

	/// <summary>Job 2: the panel of the mode passed in, else the last played, else Beginner; swipes; ranking; leaving.</summary>
	[Fact]
	public void TopScreenOpensOnModeAndSwipesBetweenPanels()
	{
		// With no data and no argument the first panel shows; Master passed in gives panel 3, and
		// a stored recent mode is used when the argument is null.
		Assert.Equal(0, Panel);
		Navigate<TopScene>(new StageParam { Mode = M.Master });
		Assert.Equal(3, Panel);
		DataSerializer.SetData(DataKeys.RecentPlayMode.ToString(), (int)M.Professional);
		var top = Navigate<TopScene>(null);
		Assert.Equal(2, Panel);
		Assert.Equal(-1500f, Field<RectTransform>(top, "panelsRT").anchoredPosition.x);

		// Trace: a mostly sideways leftward swipe moves 2 to 3; leftward again stays at 3, the
		// last panel; 40 units is too short; (100, 300) is mostly vertical and ignored; 200
		// rightward moves back to 2.
		Swipe(top, -200, 30);
		Assert.Equal(3, Panel);
		Swipe(top, -200, 0);
		Swipe(top, 40, 0);
		Swipe(top, 100, 300);
		Assert.Equal(3, Panel);
		Swipe(top, 200, 0);
		Assert.Equal(2, Panel);
		Assert.Equal(-1500f, Field<RectTransform>(top, "panelsRT").anchoredPosition.x);

		Play("click rankingButton");
		Assert.Contains(Log, l => l.StartsWith("Social (PlayGamesPlatform): ShowLeaderboardUI"));

		// Leaving the top screen ends the title animation's waits; the menu music plays on.
		var lines = Field<List<GameObject>>(Field<TitleAnimation>(top, "titleAnimation"), "blockLineList");
		// Waits up to 300 frames for the title animation to add its first block line, so the count
		// taken after leaving shows whether it keeps adding lines.
		for (var i = 0; i < 300 && lines.Count == 0; i++) EngineLoop.Frame();
		NavigationService.NavigateAsync("StageSelectScene", null).Subscribe();
		EngineLoop.Frame();
		var count = lines.Count;
		EngineLoop.Run(3f);
		Assert.Equal(count, lines.Count);
		// Single: the menu music started once and was not restarted by the re-navigations or the
		// scene change.
		Assert.Single(Log, "AudioSource: play Menu (loop)");
	}

	/// <summary>Issue 8: the fifth Beginner clear unlocks Expert once, announced by TopNewModeScene.</summary>
	[Fact]
	public void FiveClearsUnlockTheNextModeOnce()
	{
		var key = DataKeys.UnlockModeDict.ToString();
		// Four clears across two levels are not enough to unlock.
		Star(M.Beginner, L.Level_1, 1, 2);
		Star(M.Beginner, L.Level_3, 1, 2);
		Navigate<TopScene>(null);
		Assert.Null(DataSerializer.GetData<Dictionary<M, bool>>(key));
		Assert.DoesNotContain("TopNewModeScene", Scenes);

		// One more clear, at any stage of any level, is the fifth.
		Star(M.Beginner, L.Level_5, 100, 100);
		Navigate<TopScene>(null);
		Assert.Equal(new[] { M.Expert }, DataSerializer.GetData<Dictionary<M, bool>>(key).Keys);
		Assert.Contains("TopNewModeScene", Scenes);
		// The notice leaves the panel on Beginner until its button moves to Expert and closes the
		// notice.
		Assert.Equal(0, Panel);
		Play("click newModeButton");
		Assert.Equal(1, Panel);
		Assert.DoesNotContain("TopNewModeScene", Scenes);

		// Expert stays recorded as unlocked, so no second notice appears.
		Navigate<TopScene>(null);
		Assert.DoesNotContain("TopNewModeScene", Scenes);
	}

	/// <summary>Job 3: mode name and counts, level buttons or the lock panel; a level button opens its stage list.</summary>
	[Fact]
	public void ModePanelShowsCountsOrLockAndOpensALevel()
	{
		Star(M.Beginner, L.Level_1, 1, 3);
		Star(M.Beginner, L.Level_2, 1, 100, S.STAR3);
		var panel = ModePanel(M.Beginner);
		Assert.Equal("Beginner", Text(panel, "modeNameText"));
		// 3 + 100 cleared out of 5 levels of 100 stages; only the fully cleared Level 2 shows the
		// complete icon.
		Assert.Equal("103/500", Text(panel, "clearCountText"));
		var buttons = Object.FindObjectsOfType<LevelButton>();
		Assert.Equal(new[] { "3/100", "100/100", "0/100", "0/100", "0/100" }, buttons.Select(b => Text(b, "clearCountText")));
		Assert.Equal(new[] { false, true, false, false, false }, buttons.Select(b => Field<Image>(b, "completeIconImage").gameObject.activeSelf));

		ModePanel(M.Expert);
		// Panels made earlier stay in the scene, so counts add up: these five are the Beginner
		// panel's, the locked Expert panel adds none but one lock-panel text, and after unlocking
		// a third panel brings the total to ten.
		Assert.Equal(5, Object.FindObjectsOfType<LevelButton>().Length);
		Assert.Single(Object.FindObjectsOfType<Text>(), t => t.transform.parent.name == "stageLockPanelPrefab(Clone)");

		DataSerializer.SetData(DataKeys.UnlockModeDict.ToString(), new Dictionary<M, bool> { { M.Expert, true } });
		ModePanel(M.Expert);
		Assert.Equal(10, Object.FindObjectsOfType<LevelButton>().Length);
		// The seventh button is the second of the unlocked Expert panel's five, so it opens Expert
		// Level 2 and stores Expert as the recent mode.
		Play("click button 7");
		var select = Find<StageSelectScene>();
		Assert.Equal(M.Expert, select.Model.Mode.Value);
		Assert.Equal(L.Level_2, select.Model.Level.Value);
		Assert.Equal((int)M.Expert, DataSerializer.GetData<int>(DataKeys.RecentPlayMode.ToString()));
	}

	/// <summary>Job 4: 100 buttons, first three open, the rest locked; a starred one coloured; play and close.</summary>
	[Fact]
	public void StageSelectListsStagesPlaysAndCloses()
	{
		Star(M.Expert, L.Level_3, 1, 1, S.STAR2);
		Navigate<StageSelectScene>(new StageParam { Mode = M.Expert, Level = L.Level_3 });
		var buttons = Object.FindObjectsOfType<StageButton>();
		Assert.Equal(Enumerable.Range(1, 100).Select(i => i.ToString()), buttons.Select(b => Text(b, "text")));
		// Stages 1–3 are open by default and 4–100 locked; starred stage 1 takes the mode and
		// level colour, open stages 2 and 3 stay white, locked ones are gray.
		Assert.Equal(Enumerable.Range(1, 100).Select(i => i <= 3), buttons.Select(b => Field<Button>(b, "button").interactable));
		Assert.Equal(ColorCode.GetColor(M.Expert, L.Level_3), Field<Button>(buttons[0], "button").image.color);
		Assert.Equal(Color.white, Field<Button>(buttons[1], "button").image.color);
		Assert.All(buttons.Skip(3), b => Assert.Equal(Color.gray, Field<Button>(b, "button").image.color));

		Play("click button 2");
		Assert.Equal(2, Find<GameScene>().Model.Stage.Value);
		Assert.Equal(L.Level_3, Find<GameScene>().Model.Level.Value);

		Navigate<StageSelectScene>(new StageParam { Mode = M.Expert, Level = L.Level_3 });
		Play("click closeButton");
		// Closing leaves TopScene alone, on the Expert panel.
		Assert.Equal(new[] { "TopScene" }, Scenes);
		Assert.Equal(1, Panel);
	}

	/// <summary>Job 10: each star count has its own title and stars.</summary>
	[Theory]
	[InlineData(1, "CLEAR", false, true, false)]
	[InlineData(2, "GREAT", true, true, false)]
	[InlineData(3, "PERFECT", true, true, true)]
	public void ResultShowsStars(int stars, string title, bool star1, bool star2, bool star3)
	{
		var result = Result(Cleared(M.Expert, L.Level_2, 5, stars));
		Assert.Equal(title, Text(result, "resultText"));
		// Only the first three star images are checked; one star lights only the middle one.
		Assert.Equal(new[] { star1, star2, star3 }, Field<Image[]>(result, "starImages").Take(3).Select(i => i.gameObject.activeSelf));
		Assert.Equal("Level 2 - Stage 5", Text(result, "stageText"));
		Assert.Equal("BEST 9/7", Text(result, "bestCountText"));
	}

	/// <summary>Job 10: share, next stage, top; no next button on stage 100.</summary>
	[Fact]
	public void ResultSharesAndGoesOn()
	{
		var result = Result(Cleared(M.Expert, L.Level_2, 100));
		// Stage 100 has no following stage, so the next button is hidden.
		Assert.False(Field<Button>(result, "nextButton").gameObject.activeSelf);

		Result(Cleared(M.Expert, L.Level_2, 5));
		Play("click shareButton");
		// The share call is the last log line; its message names the mode, level and stage, and
		// the image is the screenshot file path.
		Assert.Contains("SocialConnector: Share message=Expertモード レベル2 ステージ5をクリアしました！ url=https://store.example/apps/unblock image=" + Properties.ScreenShotImageFilePath, Log[Log.Count - 1]);
		Play("click nextButton");
		Assert.Equal(new[] { "GameScene" }, Scenes);
		// Next replaces the result screen with the same level's following stage, 5 to 6.
		Assert.Equal(6, Find<GameScene>().Model.Stage.Value);

		Result(Cleared(M.Expert, L.Level_2, 5));
		Play("click topButton");
		Assert.Equal(new[] { "TopScene" }, Scenes);
		Assert.Equal(1, Panel);
	}

	/// <summary>Job 11: the fifth first clear offers the next mode, not on a replay nor for Master.</summary>
	[Fact]
	public void FifthFirstClearOffersNextMode()
	{
		// Five starred stages in each mode make stage 5 the fifth clear.
		Star(M.Expert, L.Level_1, 1, 5);
		Star(M.Master, L.Level_1, 1, 5);
		// Before-status STAR1 marks a replay, so nothing is offered; Master is refused even on a
		// first clear.
		Result(Cleared(M.Expert, L.Level_1, 5, 1, S.STAR1));
		Assert.DoesNotContain("ResultNextModeScene", Scenes);
		Result(Cleared(M.Master, L.Level_1, 5, 1, S.OPEN));
		Assert.DoesNotContain("ResultNextModeScene", Scenes);

		// At launch count three the notification prompt would also be due, yet only the next-mode
		// scene loads beside the result.
		DataSerializer.SetData(DataKeys.NotificationLaunchCount.ToString(), 3);
		Result(Cleared(M.Expert, L.Level_1, 5, 1, S.OPEN));
		Assert.Equal(new[] { "ResultScene", "ResultNextModeScene" }, Scenes);
		Play("click nextModeButton");
		var select = Find<StageSelectScene>();
		// The mode after Expert is Professional, opened at Level 1.
		Assert.Equal(M.Professional, select.Model.Mode.Value);
		Assert.Equal(L.Level_1, select.Model.Level.Value);
	}

	/// <summary>Job 12: the 7th first clear asks for a review once per version; issue 9's analytics label.</summary>
	[Fact]
	public void SeventhFirstClearAsksForReviewOncePerVersion()
	{
		Star(M.Expert, L.Level_3, 1, 7);
		// Seven starred stages and before-status OPEN make this the seventh first clear; the
		// analytics label joins mode and level.
		Result(Cleared(M.Expert, L.Level_3, 7, 1, S.OPEN));
		Assert.Contains("ResultReviewScene", Scenes);
		Assert.Contains("Analytics: review {label=stage_clear-Expert-Level_3}", Log);
		Play("click reviewButton");
		Assert.Contains("Application.OpenURL: https://store.example/apps/unblock", Log);
		// Clicking stores the current Application.version, which keeps ResultReviewScene from
		// opening on the same version afterwards.
		Assert.Equal(Application.version, DataSerializer.GetData<string>(DataKeys.ReviewVersion.ToString()));
		Assert.DoesNotContain("ResultReviewScene", Scenes);

		Result(Cleared(M.Expert, L.Level_3, 7, 1, S.OPEN));
		Assert.DoesNotContain("ResultReviewScene", Scenes);
	}

	/// <summary>Job 13: from the third launch a plain result screen asks about notifications until accepted.</summary>
	[Fact]
	public void ThirdLaunchAsksForNotificationsUntilAccepted()
	{
		// Each Initialize call adds a launch; after the first call the prompt is not yet shown,
		// after the second it is.
		AppInitializer.Initialize();
		Result(Cleared(M.Beginner, L.Level_1, 1));
		Assert.DoesNotContain("ResultNotificationScene", Scenes);
		AppInitializer.Initialize();
		Result(Cleared(M.Beginner, L.Level_1, 1));
		Assert.Contains("ResultNotificationScene", Scenes);
		Play("click okButton");
		Assert.True(DataSerializer.GetData<bool>(DataKeys.NotificationSet.ToString()));
		Assert.DoesNotContain("ResultNotificationScene", Scenes);

		// Once notifications are accepted, a due launch count no longer brings the prompt.
		DataSerializer.SetData(DataKeys.NotificationLaunchCount.ToString(), 3);
		Result(Cleared(M.Beginner, L.Level_1, 1));
		Assert.DoesNotContain("ResultNotificationScene", Scenes);
	}

	/// <summary>Job 14: scores sent unless lower, both boards; achievements by thresholds; sign-in first.</summary>
	[Fact]
	public void ScoresAndAchievementsAreReportedByTheRules()
	{
		const string cleared = "Social (PlayGamesPlatform): ReportScore {0} to YOUR_LEADERBOARD_ID_CLEARED_STAGE";
		// One STAR3 and one STAR1 stage give 2 cleared and 4 stars, the two totals reported.
		Star(M.Beginner, L.Level_1, 1, 1, S.STAR3);
		Star(M.Beginner, L.Level_1, 2, 2);
		GameCenterManager.ReportAllScores();
		Assert.Contains(string.Format(cleared, 2), Log);
		Assert.Contains("Social (PlayGamesPlatform): ReportScore 4 to YOUR_LEADERBOARD_ID_STAR_COUNT", Log);
		// 1 is below the stored 2 and is skipped; an equal 2 is sent again, hence two lines.
		GameCenterManager.ReportScore(GameCenterManager.LeaderBoards.ClearedStage, 1);
		GameCenterManager.ReportScore(GameCenterManager.LeaderBoards.ClearedStage, 2);
		Assert.DoesNotContain(string.Format(cleared, 1), Log);
		Assert.Equal(2, Log.Count(l => l == string.Format(cleared, 2)));
		GameCenterManager.ReportScore(GameCenterManager.LeaderBoards.ClearedStage, 3);
		GameCenterManager.ReportScore(GameCenterManager.LeaderBoards.ClearedStage, 2);
		// A later lower score leaves the stored best at 3.
		Assert.Equal(3, DataSerializer.GetData<Dictionary<GameCenterManager.LeaderBoards, long>>(DataKeys.ReportedRankingDict.ToString())[GameCenterManager.LeaderBoards.ClearedStage]);

		// Professional Level 1 fully cleared earns its achievement; 93 Expert stages do not
		// complete that level. Stars 4 + 100 + 93 = 197 pass the 1, 10, 50 and 100 marks.
		Star(M.Professional, L.Level_1, 1, 100);
		Star(M.Expert, L.Level_1, 1, 93);
		Log.Clear();
		GameCenterManager.ReportAllAchievements();
		// Report order is not fixed, so lines are compared after an ordinal sort.
		Assert.Equal(new[] { "CLEARED_PROFESSIONAL_LV1", "STAR_1", "STAR_10", "STAR_100", "STAR_50" },
			Log.Select(l => l.Replace("Social (PlayGamesPlatform): ReportProgress YOUR_ACHIEVEMENT_ID_", "").Replace(" 100%", "")).OrderBy(l => l, System.StringComparer.Ordinal));

		Log.Clear();
		// Signed out, the button signs in before showing the achievements; Split drops each line's
		// trailing detail.
		GameCenterManager.Logined = false;
		Play("click achievementButton");
		Assert.Equal(new[] { "Social (PlayGamesPlatform): Authenticate: signed in", "Social (PlayGamesPlatform): ShowAchievementsUI" }, Log.Where(l => l.StartsWith("Social")).Select(l => l.Split(" {")[0]));
	}

	/// <summary>StageParam: default statuses, cleared and star counts by mode and level.</summary>
	[Fact]
	public void StageParamCounts()
	{
		// By default stages 1–3 are OPEN and 4 on LOCKED.
		Assert.Equal(S.OPEN, StageParam.GetStageStatus(M.Beginner, L.Level_1, 3));
		Assert.Equal(S.LOCKED, StageParam.GetStageStatus(M.Beginner, L.Level_1, 4));
		Assert.Equal(0, StageParam.GetClearedCount());
		Star(M.Beginner, L.Level_1, 1, 1, S.STAR3);
		Star(M.Beginner, L.Level_1, 2, 2, S.OPEN);
		Star(M.Beginner, L.Level_1, 4, 4, S.STAR2);
		Star(M.Beginner, L.Level_2, 1, 1);
		Star(M.Expert, L.Level_1, 1, 1);
		Assert.Equal(S.STAR2, StageParam.GetStageStatus(M.Beginner, L.Level_1, 4));
		// OPEN is not a clear: 4 cleared are STAR3, STAR2 and the two STAR1 stages; stars are 3 +
		// 2 + 1 + 1 = 7.
		Assert.Equal(4, StageParam.GetClearedCount());
		Assert.Equal(3, StageParam.GetClearedCount(M.Beginner));
		Assert.Equal(2, StageParam.GetClearedCount(M.Beginner, L.Level_1));
		Assert.Equal(0, StageParam.GetClearedCount(M.Master));
		Assert.Equal(7, StageParam.GetStarCount());
	}

	/// <summary>SequenceAction runs steps in order, repeats with its parameter and waits simulated time.</summary>
	[Fact]
	public void SequenceActionRunsInOrderAndWaits()
	{
		var seen = new List<string>();
		new SequenceAction()
			.AddAction(seq => { seen.Add("a"); seq.NextWithWait(1f); })
			.AddAction(seq => {
				var i = seq.GetParam<int>();
				seen.Add("b" + i);
				if (i < 2) seq.RepeatWithWait(1f, i + 1);
				else seq.Next();
			})
			.AddAction(seq => seen.Add("c" + seq.GetParam<int>()))
			.Next();
		// Trace: "a" runs at once and waits 1 s; b0 runs at 1.0 s with the default 0, b1 at 2.0 s,
		// b2 at 3.0 s, then Next runs c at once. Next carries no parameter, so c reads 0.
		EngineLoop.Run(0.8f);
		Assert.Equal(new[] { "a" }, seen);
		EngineLoop.Run(0.4f);
		Assert.Equal(new[] { "a", "b0" }, seen);
		EngineLoop.Run(0.6f);
		Assert.Equal(new[] { "a", "b0" }, seen);
		EngineLoop.Run(1.5f);
		Assert.Equal(new[] { "a", "b0", "b1", "b2", "c0" }, seen);
	}

	/// <summary>Fade calls back once when black, reports fading while it runs, and OutIn comes back by itself.</summary>
	[Fact]
	public void FadeCallsBackOnceBlack()
	{
		var calls = 0;
		// Out reaches full black within 0.5 s and only then calls back, once.
		var fade = Fade.Out().AddOnFadeOutComplete(f => calls++);
		var image = Field<Image>(fade, "image");
		Assert.True(Fade.IsFading());
		Assert.Equal(0, calls);
		EngineLoop.Run(0.5f);
		Assert.Equal(1, calls);
		Assert.Equal(1f, image.color.a);
		Assert.False(Fade.IsFading());
		// A callback added after the fade is black runs at once, so calls goes from 1 to 11.
		fade.AddOnFadeOutComplete(f => calls += 10);
		Assert.Equal(11, calls);
		fade.In();
		EngineLoop.Run(0.5f);
		Assert.Equal(0f, image.color.a);

		// OutIn calls back at black within 0.4 s while still fading, then returns to clear by 0.8
		// s without a call to In.
		Fade.OutIn().AddOnFadeOutComplete(f => calls += 100);
		EngineLoop.Run(0.4f);
		Assert.Equal(111, calls);
		Assert.True(Fade.IsFading());
		EngineLoop.Run(0.4f);
		Assert.Equal(0f, image.color.a);
		Assert.False(Fade.IsFading());
	}
}
