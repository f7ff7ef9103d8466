/*
 * Drives the first-run intro scene. A saved level above 0 jumps straight to the game; otherwise
 * Start waits for a tap, starts the keypad fade-in and glitch fade-out, and types the header. The
 * first Enter press only turns the keypad on. After that, an answer of "0" plays the correct
 * sound, and LoadGame types the opening text, waits for another tap and loads the game scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Intro : MonoBehaviour 
{
	public Canvas MainView;
	public Camera MainCamera;
	public Keypad keypad;

	public Text HintText;
	public TypedText MainText;

	public TimedLinearIncrementer fadeInKeypad;
	public TimedLinearIncrementer fadeOutJitter;

	public AudioSource CorrectAudio;
	public AudioSource WrongAudio;

	private bool reduceJitter;

	public string HeaderText = "There is Zero Escape";
	public string FirstLevelText = "You are on floor 99. Solve each puzzle to reach the ground and escape the dark. Good luck!";

	// Use this for initialization
	IEnumerator Start () 
	{
		ZPlayerPrefs.Initialize(SystemInfo.deviceUniqueIdentifier, "ZPLAYERPREFS_SALT_PLACEHOLDER");

		if (ZPlayerPrefs.GetInt("Current Level", 0, hacker_safe: true) > 0)
		{
			SceneManager.LoadScene("Game");
		}

		yield return StartCoroutine(WaitForTouch ());


		reduceJitter = true;

		MainText.SetTextAlignment(TextAnchor.UpperCenter);

		yield return new WaitForSeconds (0.3f);

		yield return StartCoroutine(MainText.TypeMessage(HeaderText, startWithClear: true, showCursor:true));
	}

	// Update is called once per frame
	void Update () 
	{
		if (reduceJitter)
		{
			keypad.GetComponent<CanvasGroup> ().alpha = fadeInKeypad.State();
			MainCamera.GetComponent<Kino.AnalogGlitch>().scanLineJitter = fadeOutJitter.State();
			MainCamera.GetComponent<Kino.AnalogGlitch>().horizontalShake = fadeOutJitter.State();
			MainCamera.GetComponent<Kino.AnalogGlitch>().verticalJump = fadeOutJitter.State();
			MainCamera.GetComponent<Kino.AnalogGlitch>().colorDrift = fadeOutJitter.State();
		}

		// The keypad cursor blinks only while nothing has been typed.
		keypad.setCursor(keypad.InputLength() < 1);

	}

	public void Hint()
	{
		if (keypad.KeypadNumericsEnabled)
		{
			HintText.text = "Zero to escape";
		}
	}

	public void Guess(string message)
	{
		// Every call bumps this plain PlayerPrefs counter, whether or not input is enabled or the
		// answer is right.
		int previous_attempts = PlayerPrefs.GetInt("Intro Level", 0);
		PlayerPrefs.SetInt("Intro Level", previous_attempts + 1);
		PlayerPrefs.Save();

		if (keypad.KeypadNumericsEnabled) 
		{
			if (message == "0") 
			{
				CorrectAudio.Play ();

				keypad.KeypadEnableNumerics (false);
				StartCoroutine (LoadGame());
			}
			else
			{
				WrongAudio.Play ();
			}
		}
		else
		{
			// With numerics still off, this call only plays the text sound, hides its cursor and
			// enables typing; the message itself is ignored.
			MainText.PlayAudio();
			MainText.ShowCursor(false);

			keypad.KeypadEnableNumerics(true);
		}
	}

	IEnumerator LoadGame()
	{
		MainText.LetterDuration = 0.01f;
		HintText.text = String.Empty;
		yield return StartCoroutine(MainText.TypeMessage(FirstLevelText, startWithClear: true, showCursor:false));
		yield return StartCoroutine(WaitForTouch ());

		SceneManager.LoadScene("Game");
	}

	IEnumerator WaitForTouch()
	{
		// Yields each frame until mouse button 0 is pressed in that frame.
		while (!Input.GetMouseButtonDown (0))
		{
			yield return null;
		}
	}
}
