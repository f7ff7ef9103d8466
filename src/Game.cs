/*
 * Runs the main puzzle loop. SetupLevel reads the saved level, credits, attempt count and hint
 * flag, then types that level's question. Guess counts and saves wrong answers. On a right answer
 * it starts Solved, which awards credits, saves the next level, loads the ending or cutscene or
 * types a floor message, and calls SetupLevel again. Hint spends credits once per level, and
 * Update redraws glitch strength, labels, bonus bar and hint text from these fields each frame.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class Game : MonoBehaviour 
{
	public Canvas MainView;
	public Camera MainCamera;
	public Keypad keypad;

	public TypedText MainText;

	public TimedLinearIncrementer fadeOutJitter;

	public TimedLinearIncrementer fadeOutTutorialMessage;

	public AudioSource CorrectAudio;
	public AudioSource WrongAudio;
	public AudioSource CreditAudio;

	public Text LevelIndicator;
	public Text SolvedByText;
	public Text HintText;
	public Text CreditText;
	public Text TutorialMessage;

	public int QuestionsPerLevel;
	public int NumberLevels;
	public int CreditAttempts;

	private QuestionDb questionDb;
	private Question currentQuestion;

	private int level;
	private int credits;
	private int attempts;
	private int show_hint;

	// Use this for initialization
	void Start () 
	{
		AnalyticsEvent.GameStart();

		// Runs before SetupLevel so every ZPlayerPrefs read below uses a store tied to this
		// device's identifier.
		ZPlayerPrefs.Initialize(SystemInfo.deviceUniqueIdentifier, "ZPLAYERPREFS_SALT_PLACEHOLDER");

		questionDb = GameObject.Find("QuestionDb").GetComponent<QuestionDb>();

		SetupLevel();
	}

	void SetupLevel()
	{
		level = ZPlayerPrefs.GetInt("Current Level", 0, hacker_safe: true);
		credits = ZPlayerPrefs.GetInt("Credits", 0, hacker_safe: true);

		keypad.SetCreditCost(HintCost());

		AnalyticsEvent.LevelStart(level);

		GetComponent<SolvedByController>().PostScore(level);
		GetComponent<SolvedByController>().setBaseString();
		GetComponent<SolvedByController>().enableTextUpdate(true);

		// Attempts and the hint purchase are stored under per-level keys, so each new level number
		// starts from 0 for both.
		attempts = ZPlayerPrefs.GetInt("Attempts for Level " + level, 0, hacker_safe: true);
		show_hint = ZPlayerPrefs.GetInt("Bought Hint on Level " + level, 0, hacker_safe: true);

		fadeOutJitter.StartAt(Time.time);

		// Splits the flat level into a difficulty band and an index within it; with
		// QuestionsPerLevel 10, level 23 gives band 2, question 3.
		int difficulty_level = level / QuestionsPerLevel;
		int question = level - (difficulty_level * QuestionsPerLevel);

		currentQuestion = questionDb.getQuestion(difficulty_level,question);

		StartCoroutine(MainText.TypeMessage(currentQuestion.question, startWithClear: true, showCursor:false));

		keypad.KeypadEnableNumerics(true);
	}

	// Update is called once per frame
	void Update () 
	{
		MainCamera.GetComponent<Kino.AnalogGlitch>().scanLineJitter = fadeOutJitter.State();
		MainCamera.GetComponent<Kino.AnalogGlitch>().horizontalShake = fadeOutJitter.State();
		MainCamera.GetComponent<Kino.AnalogGlitch>().verticalJump = fadeOutJitter.State();
		MainCamera.GetComponent<Kino.AnalogGlitch>().colorDrift = fadeOutJitter.State();

		SolvedByText.text = "Solved by:" + GetComponent<SolvedByController>().SolvedBy;

		// Floors count down: with NumberLevels 99, level 0 shows Floor:99.
		LevelIndicator.text = "Floor:" + (NumberLevels - level);
		CreditText.text = "Credits:" + credits;

		// The bar shows the credits a correct answer would still earn; CreditAttempts 3 with 1
		// wrong try shows 2, and it drops to 0 while input is disabled.
		if (attempts < CreditAttempts && keypad.KeypadNumericsEnabled)
		{
			GetComponent<BonusBar>().Bar_Value = (CreditAttempts - attempts);
		}
		else
		{
			GetComponent<BonusBar>().Bar_Value = 0;
		}

		if (show_hint == 1 && keypad.KeypadNumericsEnabled)
		{
			HintText.text = currentQuestion.hint;
			TutorialMessage.text = String.Empty;
		}
		else
		{
			HintText.text = String.Empty;
		}

		if (fadeOutTutorialMessage.State(resetLoop:false) < 0.5)
		{
		    TutorialMessage.text = String.Empty;
		}
	}

	public void Guess(string message)
	{
		if (currentQuestion.Solved(message))
		{
			keypad.KeypadEnableNumerics(false);
			StartCoroutine (Solved());

			AnalyticsEvent.LevelComplete(level);
		}
		else if (message.Length > 0)
		{
			// Reached only for non-empty wrong input, so pressing Enter with nothing typed costs
			// no attempt; the count is saved at once so it survives a restart and still lowers the
			// reward.
			attempts++;
			ZPlayerPrefs.SetInt ("Attempts for Level " + level, attempts);
			ZPlayerPrefs.Save();

			WrongAudio.Play ();

			AnalyticsEvent.LevelFail(level);
		}
	}

	public void Hint()
	{
		// A hint is bought only once per level; a second tap with enough credits does nothing.
		if (credits >= HintCost())
		{
			if (show_hint < 1)
			{
				CreditAudio.Play ();
				show_hint += 1;

				credits -= HintCost ();

				ZPlayerPrefs.SetInt ("Bought Hint on Level " + level, show_hint);
				ZPlayerPrefs.SetInt ("Credits", credits);
				ZPlayerPrefs.Save();

				AnalyticsEvent.ItemSpent(
					AcquisitionType.Soft,
					"Hint",
					1,
					"Hint"
				);
			}
		}
		else
		{
			TutorialMessage.text = "Need " + HintCost () + " credits.";

			// The key includes the current hour as yyyyMMddHH, so the earned-credit count read
			// here is per hour; the extra prompt appears only while it is under 10.
			var thishour = int.Parse( DateTime.Now.ToString("yyyyMMddHH") );
			var gotToday = ZPlayerPrefs.GetInt ("Earned Credits" + thishour, 0, hacker_safe: true);

			if (gotToday < 10)
			{
				TutorialMessage.text += "\nTap Credits: for more.";
			}
				
			fadeOutTutorialMessage.StartAt(Time.time);
			WrongAudio.Play ();
		}
	}

	void OnApplicationQuit()
	{
		AnalyticsEvent.LevelQuit(level);
	}

	public void CreditsButton()
	{
		AnalyticsEvent.ScreenVisit("Arithmetic Mini Game");
		SceneManager.LoadScene("ArithmeticMiniGame");
	}

	public void SettingsButton()
	{
		SceneManager.LoadScene("Settings");
	}

	/// <summary>
	/// Cost rises by 5 every ten levels: levels 0 to 9 cost 5, and level 23 costs 15.
	/// </summary>
	int HintCost()
	{
		int ten_level = Mathf.Max(0, level) / 10;

		return (ten_level * 5) + 5;
	}

	IEnumerator Solved()
	{
		keypad.KeypadEnableNumerics(false);
		CorrectAudio.Play ();

		GetComponent<SolvedByController>().PostScore(level);

		// The reward is the unused attempts: CreditAttempts 3 with no wrong tries adds 3 credits.
		if (attempts < CreditAttempts) 
		{
			credits += CreditAttempts - attempts;
			CreditText.text = "Credits:" + credits;

			CreditAudio.Play ();
		}

		if (level == 17)
		{
			DeadMosquito.AndroidGoodies.AndroidAlertDialog.ShowMessageDialog
			(
				"Good game?",
				"Tap to leave a rating.",
				"Sure",
				() => 
				{
					Application.OpenURL
					(
						"market://details?id=APP_ID_PLACEHOLDER"    
					);
				},
				"No",
				() => 
				{
				},
				()=>
				{

				}
			);
		}

		int new_level = level + 1;

		// Progress is saved before any scene change below, so the new level is kept when the
		// ending or cutscene loads.
		ZPlayerPrefs.SetInt ("Current Level", new_level);
		ZPlayerPrefs.SetInt ("Credits", credits);
		ZPlayerPrefs.Save();

		int number_solved;
		// Only a numeric SolvedBy value is incremented locally; non-numeric text is left as is.
		if (int.TryParse(GetComponent<SolvedByController>().SolvedBy, out number_solved))
		{
			GetComponent<SolvedByController>().SolvedBy = (number_solved + 1).ToString();
			GetComponent<SolvedByController>().enableTextUpdate(false);
		}

		// With NumberLevels 99 and QuestionsPerLevel 10, new level 10 gives floor 89, and
		// (89+1)%10 is 0, so the cutscene loads; a negative floor loads the ending instead.
		int gamelevel = NumberLevels - new_level;

		var message = String.Format ("Moving to\nfloor {0}...", gamelevel);

		if (gamelevel < 0)
		{
			yield return new WaitForSeconds (0.9f);
			SceneManager.LoadScene ("Ending");
		}
		else if ((gamelevel + 1) % QuestionsPerLevel == 0)
		{
			MainText.Clear ();
			yield return new WaitForSeconds (0.9f);
			SceneManager.LoadScene ("CutSceneMinimal");
		}

		MainText.LetterDuration = 0.03f;
		yield return StartCoroutine (MainText.TypeMessage(message, startWithClear: true, showCursor:false));
		yield return new WaitForSeconds (1.0f);
		SetupLevel();
	}
}
