/*
 * Collects keypad button presses into a bounded text buffer and raises events. Enter sends the
 * buffer and clears it, "?" raises the hint event, and other keys are appended and echoed. Update
 * redraws the input box each frame with a blinking underscore cursor while typing is allowed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[Serializable]
public class KeypressEvent : UnityEvent<String> {}

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(Text))]
public class Keypad : MonoBehaviour {
	public Text InputBox;
	public Text CreditCost;

	public int MaxCharacters = 10;

	public bool KeypadNumericsEnabled = true;

	public AudioSource KeypadAudio;
	public AudioSource KeypadNoTypeAudio;

	public TimedAlternator cursorBlink;

	public bool AlwaysEnableEnter;

	public KeypressEvent enterPressed;
	public KeypressEvent keypadPressed;
	public UnityEvent hintPressed;

	private string InputText = String.Empty;
	private bool cursorOn = true;

	// Use this for initialization
	void Start () 
	{
	}

	public void setCursor(bool cursor_enabled)
	{
		cursorOn = cursor_enabled;
	}

	// Update is called once per frame
	void Update () 
	{
		// The cursor is hidden once the buffer is full, so a full box shows no spare slot.
		if (KeypadNumericsEnabled && cursorBlink != null && InputText.Length < MaxCharacters && cursorOn)
		{
			var cursor = cursorBlink.State() ? "_" : " ";
			InputBox.text = InputText + cursor;
		}
		else
		{
			InputBox.text = InputText;
		}
	}

	public void SetCreditCost(int cost)
	{
		CreditCost.text = "¢" + cost;
	}

	/// <summary>
	/// The key's identity comes from the button's label text, so only labels exactly "ENT" or "?"
	/// act as commands.
	/// </summary>
	public void Input(Text keyText)
	{
		if (!KeypadNumericsEnabled)
		{
			// Allow ENT to trigger even when input is disabled if the option is set
			if (!(keyText.text == "ENT" && AlwaysEnableEnter))
			{
				KeypadNoTypeAudio.Play ();
				return;
			}
		}

		if (keyText.text == "ENT")
		{
			enterPressed.Invoke(InputText);
			InputText = String.Empty;
		}
		else if (keyText.text == "?")
		{
			hintPressed.Invoke();
		}
		else if (InputText.Length < MaxCharacters)
		{
			InputText += keyText.text;
			keypadPressed.Invoke(keyText.text);
		}
		else
		{
			// A full buffer rejects the key with the no-type sound and skips the normal click.
			KeypadNoTypeAudio.Play ();
			return;
		}

		KeypadAudio.Play ();
	}

	public void ClearKeypad()
	{
		InputText = String.Empty;
	}

	public void KeypadEnableNumerics(bool active)
	{
		KeypadNumericsEnabled = active;
	}

	public int InputLength()
	{
		return InputText.Length;
	}
}
