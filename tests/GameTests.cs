/*
 * Runs the game without a screen through Program.Boot, Program.Run and Program.Command, then
 * checks what it did through the UI text shown, where objects stand and the lines Engine logs for
 * scene loads, sounds, analytics, dialogs and links. Most tests begin with Start, which clears
 * PlayerPrefs and writes saved values through ZPlayerPrefs. Saved values then carry over a Restart
 * but not over a new Start. Engine.Lines, the Social boards and the dialog buttons are static and
 * shared, so parallel test runs are switched off.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	/// <summary>
	/// Encrypt below derives the shipped-file key from this salt alone, the same way ZPlayerPrefs
	/// does, so the rows it writes decrypt in QuestionDb.
	/// </summary>
	const string Salt = "ZPLAYERPREFS_SALT_PLACEHOLDER";

	// A new run of the start at the given scene, with these saved values
	static void Start(string scene, int level = 0, int credits = 0)
	{
		// Clearing first stops values from an earlier test leaking in, and Initialize must come
		// before SetInt because SetInt encrypts under the key it sets.
		PlayerPrefs.DeleteAll();
		ZPlayerPrefs.Initialize(SystemInfo.deviceUniqueIdentifier, Salt);
		ZPlayerPrefs.SetInt("Current Level", level);
		ZPlayerPrefs.SetInt("Credits", credits);
		Restart(scene);
	}

	static void Restart(string scene, bool reset = false)
	{
		Program.Boot(reset, scene);
		// Three seconds of run time after each boot or command let animations and delayed scene
		// loads finish before anything is asserted.
		Program.Run(3);
	}

	static void Press(params string[] commands)
	{
		foreach (string command in commands)
		{
			Program.Command(command);
			Program.Run(3);
		}
	}

	static void Answer(string number)
	{
		// For example, "15" becomes the presses "1", "5", "ENT".
		Press(number.Select(c => c.ToString()).Append("ENT").ToArray());
	}

	static string Shown(string name)
	{
		return GameObject.Find(name).GetComponent<Text>().text;
	}

	static T Find<T>(string name)
	{
		return GameObject.Find(name).GetComponent<T>();
	}

	static string Cell(string name)
	{
		Vector3 position = GameObject.Find(name).transform.position;
		// Rounding turns a position such as (3.98, 0.02) into the cell "4,0".
		return Mathf.RoundToInt(position.x) + "," + Mathf.RoundToInt(position.y);
	}

	static bool Logged(string line)
	{
		// This matches whole logged lines only, not prefixes.
		return Engine.Lines.Contains(line);
	}

	[Fact]
	public void IntroCutscenePlaysForANewPlayerThenLoadsIntro()
	{
		Start("IntroCutscene");
		Assert.True(Find<UnityEngine.Tilemaps.TilemapRenderer>("Tiles").enabled && Find<SpriteRenderer>("ExitDoor").enabled);
		Assert.Equal("4,0", Cell("Player"));
		Assert.False(Logged("scene: Intro"));
		// The intro cutscene loads Intro only after more time has passed, while a saved level of 2
		// skips straight to Game.
		Program.Run(3);
		Assert.True(Logged("scene: Intro"));

		Start("IntroCutscene", level: 2);
		Assert.True(Logged("scene: Game"));
	}

	[Fact]
	public void ResetStartBeginsNew()
	{
		Start("IntroCutscene", level: 5, credits: 20);
		Restart("IntroCutscene", reset: true);
		Assert.False(Logged("scene: Game"));
		// A reset boot starts over, so the saved 20 credits read back as 0.
		Assert.Equal(0, ZPlayerPrefs.GetInt("Credits", 0));
	}

	[Fact]
	public void TitlePuzzleIsSolvedWithZero()
	{
		Start("Intro");
		Assert.Equal(0, Find<CanvasGroup>("Keypad").alpha);
		Press("tap");
		Assert.Equal("There is Zero Escape_", Shown("MainText"));
		Assert.Equal(1, Find<CanvasGroup>("Keypad").alpha);
		Press("5", "ENT", "?");
		Assert.False(Logged("sound: WrongAudio"));
		Assert.Equal("Zero to escape", Shown("HintText"));
		Answer("5");
		Assert.True(Logged("sound: WrongAudio"));
		Answer("0");
		Assert.True(Logged("sound: CorrectAudio"));
		Assert.StartsWith("You are on floor 19.", Shown("MainText"));
		Press("tap");
		Assert.True(Logged("scene: Game"));
		// This read uses plain PlayerPrefs, so this key is stored unencrypted.
		Assert.Equal(3, PlayerPrefs.GetInt("Intro Level"));
	}

	[Fact]
	public void FloorsCountAttemptsAndPayBonusesThatSurviveARestart()
	{
		Start("Game");
		// The floor shown is 19 minus the level: level 0 is floor 19, level 1 is 18, and level 5
		// later is 14.
		Assert.Equal(new[] { "1, 2, 4, 8, ?", "Floor:19", "Credits:0", "|||||" }, new[] { "MainText", "LevelIndicator", "CreditText", "BonusBar" }.Select(Shown));
		Answer("15");
		Press("ENT");
		// The extra ENT on empty input plays no second wrong sound, while the wrong answer costs
		// one bar, from five to four.
		Assert.Equal(1, Engine.Lines.Count(l => l == "sound: WrongAudio"));
		Assert.Equal("||||", Shown("BonusBar"));
		Restart("Game");
		Assert.Equal("||||", Shown("BonusBar"));
		Press("1", "6");
		Program.Command("ENT");
		// Stopping 0.8 seconds after ENT catches the moving message before the next floor appears.
		Program.Run(0.8f);
		Assert.Equal("Moving to\nfloor 18...", Shown("MainText"));
		Program.Run(3);
		// Credits rise by 4, the bars left when the floor was solved, and the bar refills to five.
		Assert.Equal(new[] { "7 x 6", "Floor:18", "Credits:4", "|||||" }, new[] { "MainText", "LevelIndicator", "CreditText", "BonusBar" }.Select(Shown));
		Restart("Game");
		Assert.Equal(new[] { "Floor:18", "Credits:4" }, new[] { "LevelIndicator", "CreditText" }.Select(Shown));
	}

	[Fact]
	public void HintsAreBoughtOnceAndRefusedWithoutCredits()
	{
		Start("Game", level: 10);
		Assert.Equal("¢10", Shown("CreditCost"));

		Start("Game", level: 3, credits: 7);
		// The second "?" charges nothing more: 7 minus the cost of 5 leaves 2, and the bought hint
		// is still there after a restart.
		Press("?", "?");
		Assert.Equal("Count in threes", Shown("HintText"));
		Assert.Equal("Credits:2", Shown("CreditText"));
		Restart("Game");
		Assert.Equal("Count in threes", Shown("HintText"));

		Start("Game", level: 4, credits: 2);
		Press("?");
		Assert.Equal("Need 5 credits.\nTap Credits: for more.", Shown("TutorialMessage"));
		Assert.True(Logged("sound: WrongAudio"));
		Program.Run(3);
		// The refusal message clears itself within three seconds.
		Assert.Equal("", Shown("TutorialMessage"));
	}

	[Fact]
	public void EscapeRoomAndEndingFollowTheirFloors()
	{
		Start("Game", level: 4);
		Answer("50");
		// Solving floor 4 leads to the escape room, and solving level 19 leads to the ending.
		Assert.True(Logged("scene: CutSceneMinimal"));

		Start("Game", level: 19);
		Answer("6");
		Assert.True(Logged("scene: Ending"));
	}

	[Fact]
	public void EscapeRoomIsLeftByTheDoorBeyondTheTeleporters()
	{
		Start("CutSceneMinimal", level: 5);
		Assert.Equal("05", Shown("LevelIndicator"));
		Press("6", "ENT");
		Assert.True(Logged("sound: WrongAudio"));
		Assert.Equal("0,0", Cell("Player"));
		// At this point ENT sounds wrong, and the move is neither made nor kept in commandBuffer.
		Assert.Empty(Find<Player>("Player").commandBuffer);

		Program.Run(1);
		Program.Command("2");
		float top = 0;
		// The jump is sampled every frame so that its peak of exactly one cell can be seen before
		// the player lands back on 0,0.
		for (int frame = 0; frame < 120; frame++)
		{
			Program.Run(1 / 60f);
			top = Math.Max(top, GameObject.Find("Player").transform.position.y);
		}
		Assert.Equal(1, top);
		Assert.Equal("0,0", Cell("Player"));

		// A move left from column 0 goes nowhere and is not queued.
		Press("4");
		Assert.Equal("0,0", Cell("Player"));
		Assert.Empty(Find<Player>("Player").commandBuffer);

		Program.Run(1);
		// Three steps right and then 8 on the teleporter put the player at its pair on 6,0, which
		// the playing ToParticles shows.
		Press("6", "6", "6", "8");
		Assert.Equal("6,0", Cell("Player"));
		Assert.True(Find<ParticleSystem>("ToParticles").isPlaying);
		Press("ENT");
		Assert.True(Logged("sound: CorrectAudio"));
		Assert.True(Logged("scene: Game"));
		Assert.Equal("Floor:14", Shown("LevelIndicator"));
	}

	[Fact]
	public void EndingOpensTheFinalDoorThenLoadsItsNextScene()
	{
		Start("Ending", level: 20);
		Assert.True(Find<Animator>("ExitDoor").GetCurrentAnimatorStateInfo(0).IsName("Opened"));
		Assert.Equal("2,0", Cell("Player"));
		Assert.True(Logged("scene Credits is not in this build"));
	}

	[Fact]
	public void SolvedByCountsThePlayersPastTheFloorUnlessSwitchedOff()
	{
		Start("Game", level: 2);
		// The leaderboard keeps scores from earlier tests, so the count is read as a baseline
		// rather than assumed.
		int before = int.Parse(Shown("SolvedByText").Substring("Solved by:".Length));
		// A reported score of 3 counts as a player past level 2.
		Social.ReportScore(3, "solved_by", success => { });
		Restart("Game");
		Assert.Equal("Solved by:" + (before + 1), Shown("SolvedByText"));
		Press("6");
		Program.Command("ENT");
		Program.Run(0.5f);
		// Solving the floor reports a score of its own, and it is counted after half a second.
		Assert.Equal("Solved by:" + (before + 2), Shown("SolvedByText"));

		Press("settings", "toggle", "exit");
		// With Solved by switched off, the number is left blank.
		Assert.Equal("Solved by:", Shown("SolvedByText"));
	}

	[Fact]
	public void SettingsSwitchSolvedBySaveItAndLeave()
	{
		Start("Settings");
		Assert.Equal(">Solved by enabled", Shown("SolvedByButton"));
		Press("toggle");
		Restart("Settings");
		Assert.Equal(">Solved by disabled", Shown("SolvedByButton"));
		Press("toggle");
		Assert.Equal(">Solved by enabled", Shown("SolvedByButton"));
		Press("privacy", "exit");
		Assert.True(Logged("url: https://www.dranotro.co.uk/privacy-policy/"));
		Assert.True(Logged("scene: Game"));
	}

	[Fact]
	public void GameButtonsOpenTheMiniGameAndSettings()
	{
		Start("Game");
		Press("credits", "settings");
		Assert.True(Logged("analytics: ScreenVisit Arithmetic Mini Game"));
		Assert.True(Logged("scene ArithmeticMiniGame is not in this build"));
		Assert.True(Logged("scene: Settings"));
	}

	[Fact]
	public void RatingIsAskedForAtLevelSeventeen()
	{
		Start("Game", level: 17);
		Answer("366");
		Assert.True(Logged("dialog: Good game? / Tap to leave a rating. [Sure] [No]"));
		Press("Sure");
		Assert.True(Logged("url: market://details?id=APP_ID_PLACEHOLDER"));
	}

	[Fact]
	public void SavedValuesAlteredOutsideReadAsTheDefault()
	{
		PlayerPrefs.DeleteAll();
		ZPlayerPrefs.Initialize(SystemInfo.deviceUniqueIdentifier, Salt);
		ZPlayerPrefs.SetInt("Credits", 9);
		ZPlayerPrefs.Save();
		// The saved file holds one tab-separated name and value, and the name is an HMAC that does
		// not contain the plain name.
		string[] stored = File.ReadAllLines("PlayerPrefs.txt").Single().Split('\t');
		Assert.DoesNotContain("Credits", stored[0]);
		Restart("Game");
		Assert.Equal("Credits:9", Shown("CreditText"));

		// Changing one base64 character alters the stored bytes, so the read fails and the game
		// falls back to the default of 0.
		PlayerPrefs.SetString(stored[0], stored[1].Substring(0, 20) + (stored[1][20] == 'A' ? 'B' : 'A') + stored[1].Substring(21));
		Restart("Game");
		Assert.Equal("Credits:0", Shown("CreditText"));
	}

	[Fact]
	public void ShippedQuestionsAreReadForEachLevel()
	{
		Start("Game", level: 7);
		Assert.Equal("2, 3, 5, 7, 11, ?", Shown("MainText"));
		Answer("13");
		Assert.True(Logged("analytics: LevelComplete 7"));
	}

	[Fact]
	public void QuestionRowsFollowTheFileRules()
	{
		ZPlayerPrefs.Initialize(SystemInfo.deviceUniqueIdentifier, Salt);
		QuestionDb db = new GameObject("QuestionDb").AddComponent<QuestionDb>();
		// The rows test the file rules: lines before "Level" are skipped, quoted fields keep
		// commas and doubled quotes, empty answers and blank lines are dropped, and CRLF is
		// accepted.
		db.dataFile = new TextAsset(Encrypt("Before any level,h,1\nLevel\r\n\"a, \"\"b\"\"\",hint,1,,2\r\n\r\n\nc,d,3"));
		Question first = db.getQuestion(0, 0);
		Assert.Equal("a, \"b\"", first.question);
		Assert.Equal(new[] { "1", "2" }, first.answers);
		Assert.Equal("c", db.getQuestion(0, 1).question);
		Assert.Equal(new[] { "3" }, db.getQuestion(0, 1).answers);
	}

	static string Encrypt(string text)
	{
		// This matches ZPlayerPrefs.Derive(salt, salt), which gives the key for shipped files.
		byte[] key = Rfc2898DeriveBytes.Pbkdf2(Salt, Encoding.UTF8.GetBytes(Salt), 1000, HashAlgorithmName.SHA256, 32);
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)).ToArray());
		}
	}

	[Fact]
	public void GlitchFadesAndCursorBlinks()
	{
		Start("Game");
		Press("1", "6");
		Program.Command("ENT");
		Program.Run(2.5f);
		// The glitch is still strong 2.5 seconds after ENT and has faded to zero a second later.
		Assert.True(Find<Kino.AnalogGlitch>("Main Camera").scanLineJitter > 0);
		Program.Run(1);
		Assert.Equal(0, Find<Kino.AnalogGlitch>("Main Camera").scanLineJitter);
		string shown = Shown("Input");
		Program.Run(0.5f);
		// Half a second later the input text differs because the cursor has blinked.
		Assert.NotEqual(shown, Shown("Input"));
	}

	[Fact]
	public void AnalyticsEventsAreSentWhereTheGameSendsThem()
	{
		Start("Game", credits: 5);
		Answer("3");
		Press("?");
		Answer("16");
		// Quitting sends LevelQuit for the level that is open, here 1.
		Engine.Quit();
		Assert.Equal(new[] { "GameStart", "LevelStart 0", "LevelFail 0", "ItemSpent Soft Hint 1 Hint", "LevelComplete 0", "LevelStart 1", "LevelQuit 1" },
			Engine.Lines.Where(l => l.StartsWith("analytics: ")).Select(l => l.Substring(11)));
	}
}
