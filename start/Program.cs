// The start: does the engine's part for the game. It builds each scene from the game's classes
// as the Unity scenes hold them, runs the frames, takes one command a line and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DeadMosquito.AndroidGoodies;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// All state is static: Buttons holds the commands of whichever scene was built last, and reset
/// lasts until the first intro cutscene is built.
/// </summary>
public static class Program
{
	/// <summary>
	/// Passed to the Game scene, and written over any "99" in the intro's first-level text.
	/// </summary>
	public const int NumberLevels = 19;
	/// <summary>
	/// One simulated frame; Run(3) steps about 180 frames of this length.
	/// </summary>
	const float FrameTime = 1 / 60f;

	// The buttons of the scene on screen, by the command that presses them
	public static readonly Dictionary<string, Action> Buttons = new Dictionary<string, Action>();
	static bool reset;

	/// <summary>
	/// Reads commands until input ends. "wait 1.5" runs 1.5 seconds of frames; any other first word
	/// is pressed and then given 3 seconds. The screen prints after each line, and at the end Quit
	/// sends OnApplicationQuit and saves the prefs.
	/// </summary>
	public static void Main(string[] args)
	{
		Boot(args.Contains("reset"));
		Run(3);
		Print();
		for (string line; (line = Console.ReadLine()) != null; )
		{
			string[] words = line.Trim().Split(' ');
			if (words[0] == "wait")
			{
				// Invariant culture, so the decimal separator is always a dot.
				Run(float.Parse(words[1], CultureInfo.InvariantCulture));
			}
			else
			{
				Command(words[0]);
				Run(3);
			}
			Print();
		}
		Engine.Quit();
	}

	/// <summary>
	/// Clear empties the engine first, and LoadScene only records the name, so the frame below is
	/// what builds firstScene, at its end.
	/// </summary>
	public static void Boot(bool resetPrefs, string firstScene = "IntroCutscene")
	{
		reset = resetPrefs;
		var scenes = new Dictionary<string, Action>
		{
			["IntroCutscene"] = IntroCutscene,
			["Intro"] = Intro,
			["Game"] = Game,
			["Settings"] = Settings,
			["CutSceneMinimal"] = CutSceneMinimal,
			["Ending"] = Ending,
		};
		foreach (var scene in scenes)
		{
			// Each wrapper empties Buttons before building, so a scene's commands never outlive
			// it; the foreach variable is fresh for each pass, so each lambda keeps its own scene.
			Engine.Scenes[scene.Key] = () => { Buttons.Clear(); scene.Value(); };
		}
		Engine.Clear();
		UnityEngine.SceneManagement.SceneManager.LoadScene(firstScene);
		Engine.Frame(FrameTime);
		// This is set after the first load, so on a first Boot the empty start prints nothing.
		// Each later load prints the outgoing screen before its objects are removed.
		Engine.SceneEnding = Print;
	}

	public static void Run(float seconds)
	{
		// The loop uses float steps, so Run(0) runs no frame, and a sum of sixtieths can fall just
		// short of seconds and add one frame.
		for (float time = 0; time < seconds; time += FrameTime)
		{
			Engine.Frame(FrameTime);
		}
	}

	/// <summary>
	/// A tap only raises the flag for the next frame. A button runs under Engine.Safe, so its
	/// exception is logged rather than ending the loop. Other words go to the dialog, and only its
	/// refusal prints "no button".
	/// </summary>
	public static void Command(string command)
	{
		if (command == "tap")
		{
			Engine.Tap();
		}
		else if (Buttons.ContainsKey(command))
		{
			Engine.Safe(Buttons[command]);
		}
		else if (!AndroidAlertDialog.Press(command))
		{
			Console.WriteLine("no button " + command);
		}
	}

	/// <summary>
	/// Prints "--", then each non-blank Text as "name: text" with line breaks turned into spaces,
	/// then one line of enabled renderers per object name, then any glitch with jitter above zero.
	/// For example, two Ground renderers at x 0 and 1 give "Ground (0,-1) (1,-1)".
	/// </summary>
	static void Print()
	{
		Console.WriteLine("--");
		foreach (Text text in Engine.All<Text>().Where(t => t.text.Trim().Length > 0))
		{
			Console.WriteLine(text.gameObject.name + ": " + text.text.Replace("\n", " "));
		}
		foreach (var shown in Engine.All<Renderer>().Where(r => r.enabled).GroupBy(r => r.gameObject.name))
		{
			Console.WriteLine(shown.Key + " " + String.Join(" ", shown.Select(Cell)));
		}
		foreach (Kino.AnalogGlitch glitch in Engine.All<Kino.AnalogGlitch>().Where(g => g.scanLineJitter > 0))
		{
			Console.WriteLine("glitch: " + glitch.scanLineJitter.ToString("0.00"));
		}
	}

	static string Cell(Renderer renderer)
	{
		Vector3 position = renderer.transform.position;
		Animator animator = renderer.GetComponent<Animator>();
		// Idle is left out, so an opened door at x 4 prints "(4,0) Opened"; the && relies on
		// Object's bool conversion as a null test.
		string state = animator && animator.state != "Idle" ? " " + animator.state : String.Empty;
		return "(" + Mathf.RoundToInt(position.x) + "," + Mathf.RoundToInt(position.y) + ")" + state;
	}

	static GameObject Make(string name, float x = 0, float y = 0, string layer = "Default")
	{
		var made = new GameObject(name);
		made.transform.position = new Vector3(x, y);
		made.layer = LayerMask.NameToLayer(layer);
		return made;
	}

	static T Make<T>(string name) where T : Component
	{
		return Make(name).AddComponent<T>();
	}

	static Text Label(string name, string text = "")
	{
		Text label = Make<Text>(name);
		label.text = text;
		return label;
	}

	static TimedLinearIncrementer Fade(string name, float from, float to, float seconds)
	{
		TimedLinearIncrementer fade = Make<TimedLinearIncrementer>(name);
		fade.StartValue = from;
		fade.EndValue = to;
		fade.Duration = seconds;
		return fade;
	}

	static Camera MakeCamera()
	{
		Camera camera = Make<Camera>("Main Camera");
		camera.gameObject.AddComponent<Kino.AnalogGlitch>();
		return camera;
	}

	static TypedText MakeMainText(float letterDuration)
	{
		TypedText mainText = Make<TypedText>("MainText");
		mainText.LetterDuration = letterDuration;
		mainText.TypeAudio = Make<AudioSource>("TypeAudio");
		return mainText;
	}

	// The keypad's buttons hand their label to Keypad.Input
	static Keypad MakeKeypad()
	{
		Keypad keypad = Make("Keypad", 0, -5).AddComponent<Keypad>();
		keypad.InputBox = Label("Input");
		keypad.CreditCost = Label("CreditCost");
		keypad.KeypadAudio = Make<AudioSource>("KeypadAudio");
		keypad.KeypadNoTypeAudio = Make<AudioSource>("KeypadNoTypeAudio");
		keypad.cursorBlink = Make<TimedAlternator>("CursorBlink");
		keypad.enterPressed = new KeypressEvent();
		keypad.keypadPressed = new KeypressEvent();
		keypad.hintPressed = new UnityEvent();
		foreach (string key in "0 1 2 3 4 5 6 7 8 9 ? ENT".Split(' '))
		{
			// Made with new, not Make, so it has no GameObject, stays out of the engine's objects
			// and never prints.
			var label = new Text { text = key };
			// So the command "7" calls Input with a Text reading "7".
			Buttons[key] = () => keypad.Input(label);
		}
		return keypad;
	}

	static void IntroCutscene()
	{
		// Cleared here, so the prefs are deleted only by the first intro cutscene of a run, even
		// if the scene loads again.
		if (reset)
		{
			Make<DeletePlayerPrefs>("DeletePlayerPrefs");
			reset = false;
		}
		IntroCutscene intro = Make<IntroCutscene>("IntroCutscene");
		// Ground runs from x 0 to 4 with the door at 4, and the player is a cutscene leading to
		// Intro, fed the listed commands.
		Player player = MakePlayer(new[] { 0, 1, 2, 3, 4 }, 4, "Intro", "6", "6", "6", "h", "n", "6", "w");
		intro.tiles = Make("Tiles", 0, -1).AddComponent<TilemapRenderer>();
		intro.character = player.GetComponent<SpriteRenderer>();
		intro.door = player.ExitDoor.GetComponent<SpriteRenderer>();
		intro.tiles.enabled = intro.character.enabled = intro.door.enabled = false;
	}

	static void Intro()
	{
		Intro intro = Make<Intro>("Intro");
		intro.MainCamera = MakeCamera();
		intro.keypad = MakeKeypad();
		intro.keypad.KeypadNumericsEnabled = false;
		intro.keypad.AlwaysEnableEnter = true;
		intro.keypad.GetComponent<CanvasGroup>().alpha = 0;
		intro.keypad.enterPressed.AddListener(intro.Guess);
		intro.keypad.hintPressed.AddListener(intro.Hint);
		intro.HintText = Label("HintText");
		intro.MainText = MakeMainText(0.05f);
		intro.fadeInKeypad = Fade("FadeInKeypad", 0, 1, 2);
		intro.fadeOutJitter = Fade("FadeOutJitter", 1, 0, 2);
		intro.CorrectAudio = Make<AudioSource>("CorrectAudio");
		intro.WrongAudio = Make<AudioSource>("WrongAudio");
		intro.FirstLevelText = intro.FirstLevelText.Replace("99", NumberLevels.ToString());
	}

	static void Game()
	{
		// Questions come from the assembly's embedded resource Questions.bytes, read whole as
		// text.
		Make<QuestionDb>("QuestionDb").dataFile = new TextAsset(new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("Questions.bytes")).ReadToEnd());

		Game game = Make<Game>("Game");
		game.gameObject.AddComponent<SolvedByController>();
		// BonusBar's Update writes Bar_Value bars into this label every frame.
		game.gameObject.AddComponent<BonusBar>().Bar = Label("BonusBar");
		game.MainCamera = MakeCamera();
		game.keypad = MakeKeypad();
		game.keypad.enterPressed.AddListener(game.Guess);
		game.keypad.hintPressed.AddListener(game.Hint);
		game.MainText = MakeMainText(0.03f);
		game.fadeOutJitter = Fade("FadeOutJitter", 1, 0, 1.5f);
		game.fadeOutTutorialMessage = Fade("FadeOutTutorialMessage", 1, 0, 8);
		game.CorrectAudio = Make<AudioSource>("CorrectAudio");
		game.WrongAudio = Make<AudioSource>("WrongAudio");
		game.CreditAudio = Make<AudioSource>("CreditAudio");
		game.LevelIndicator = Label("LevelIndicator");
		game.SolvedByText = Label("SolvedByText");
		game.HintText = Label("HintText");
		game.CreditText = Label("CreditText");
		game.TutorialMessage = Label("TutorialMessage", "Tap ? for a hint.");
		game.QuestionsPerLevel = 5;
		game.NumberLevels = NumberLevels;
		game.CreditAttempts = 5;
		Buttons["credits"] = game.CreditsButton;
		Buttons["settings"] = game.SettingsButton;
	}

	static void Settings()
	{
		SettingsScript settings = Make<SettingsScript>("Settings");
		settings.SolvedByButton = Label("SolvedByButton");
		Buttons["toggle"] = settings.ToggleSolvedBy;
		Buttons["exit"] = settings.ExitSettings;
		Buttons["privacy"] = settings.OpenPrivacyUrl;
	}

	// The escape room: a gap in the ground, a pair of teleporters across it, the door at the far one
	static void CutSceneMinimal()
	{
		// Ground skips x 4 and 5, leaving a gap. With no next scene, CutsceneProcess is false and
		// the command list is empty; the keypad's enter and key events go to the player instead.
		Player player = MakePlayer(new[] { 0, 1, 2, 3, 6, 7 }, 6, null);
		player.keypad.enterPressed.AddListener(player.EnterPressed);
		player.keypad.keypadPressed.AddListener(player.KeyPressed);
		player.levelIndicator = Label("LevelIndicator");
		// Only here does the door get DoorOpenedEvent, which calls the player's NextLevel when the
		// Open clip ends.
		player.ExitDoor.AddComponent<DoorExit>().player = player;
		TeleporterScript from = Teleporter("TeleporterA", 3, player);
		TeleporterScript to = Teleporter("TeleporterB", 6, player);
		// Each teleporter points at the other, on either side of the gap at x 3 and 6.
		from.Pair = to;
		to.Pair = from;
	}

	static void Ending()
	{
		// Credits is not among Boot's scenes, so a load of it only logs that it is not in this
		// build, and the Ending stays.
		Player player = MakePlayer(new[] { 0, 1, 2, 3, 4 }, 3, "Credits", "6", "6", "x");
		// FinalDoorExit has no DoorOpenedEvent, so the event sent when the Open clip ends finds no
		// method and does nothing.
		player.ExitDoor.AddComponent<FinalDoorExit>();
	}

	static TeleporterScript Teleporter(string name, int x, Player player)
	{
		GameObject teleporter = Make(name, x, 0, "teleporter");
		teleporter.AddComponent<SpriteRenderer>();
		teleporter.AddComponent<BoxCollider2D>();
		TeleporterScript script = teleporter.AddComponent<TeleporterScript>();
		script.player = player;
		return script;
	}

	// The player at (0,0) over ground cells at y = -1, and a door; a cutscene when it has a next scene
	static Player MakePlayer(int[] ground, int doorX, string nextScene, params string[] commands)
	{
		foreach (int x in ground)
		{
			GameObject cell = Make("Ground", x, -1, "ground");
			cell.AddComponent<SpriteRenderer>();
			cell.AddComponent<BoxCollider2D>();
		}

		GameObject door = Make("ExitDoor", doorX, 0, "door");
		door.AddComponent<SpriteRenderer>();
		door.AddComponent<BoxCollider2D>();
		// After 1 second in Open, the clip's event goes to the door's behaviours and the state
		// becomes Opened, which has no clip and so stays.
		door.AddComponent<Animator>().clips["Open"] = new Animator.Clip(1, "DoorOpenedEvent") { next = "Opened" };

		GameObject body = Make("Player", 0, 0, "player");
		body.AddComponent<SpriteRenderer>();
		// The collider is 0.8 wide. Against the ground at (0,-1) the overlap is 0.9 across and 0
		// down, which counts as a touch. A door one cell to the side is 0.1 apart and not touched.
		body.AddComponent<BoxCollider2D>().size = new Vector3(0.8f, 1);
		Animator animator = body.AddComponent<Animator>();
		animator.clips["TurnAround"] = new Animator.Clip(0.3f, "TurnAroundEvent");
		animator.clips["Jump"] = new Animator.Clip(0.4f, "JumpMoveUpEvent", "ActionCompletedEvent");
		// Crouched has no clip, so the player stays crouched until a trigger or bool moves it.
		animator.clips["Crouching"] = new Animator.Clip(0.3f, "ActionCompletedEvent") { next = "Crouched" };
		animator.clips["WalkIntoScreen"] = new Animator.Clip(1, "DisablePlayerSprite", "ActionCompletedEvent");
		foreach (string trigger in new[] { "Wave", "ScratchNose", "HalfTurn" })
		{
			animator.clips[trigger] = new Animator.Clip(1, "ActionCompletedEvent");
		}

		Player player = body.AddComponent<Player>();
		player.CutsceneProcess = nextScene != null;
		player.NextScene = nextScene;
		player.commandBuffer = commands.ToList();
		player.gravityEnabled = true;
		player.MainCamera = MakeCamera();
		player.fadeOutJitter = Fade("FadeOutJitter", 1, 0, 1);
		player.ExitDoor = door;
		player.keypad = MakeKeypad();
		player.CorrectAudio = Make<AudioSource>("CorrectAudio");
		player.WrongAudio = Make<AudioSource>("WrongAudio");
		player.CreditAudio = Make<AudioSource>("CreditAudio");
		player.fromParticles = Make<ParticleSystem>("FromParticles");
		player.toParticles = Make<ParticleSystem>("ToParticles");
		return player;
	}
}
