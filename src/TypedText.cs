/*
 * Keeps the typed letters in one string and rebuilds the Text from it on every change, adding an
 * underscore while the cursor is on, so typing, Clear and ShowCursor always agree.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Types a message into its Text a letter at a time
[RequireComponent(typeof(Text))]
public class TypedText : MonoBehaviour
{
	public float LetterDuration = 0.05f;
	public AudioSource TypeAudio;

	private string typed = String.Empty;
	private bool cursorOn;

	/// <summary>
	/// An iterator, so nothing runs, not even the clear, until it is stepped, as by StartCoroutine;
	/// without startWithClear the message is appended to the text already typed.
	/// </summary>
	public IEnumerator TypeMessage(string message, bool startWithClear, bool showCursor)
	{
		if (startWithClear)
		{
			Clear();
		}

		ShowCursor(showCursor);

		foreach (char letter in message)
		{
			typed += letter;
			Show();
			yield return new WaitForSeconds(LetterDuration);
		}
	}

	public void Clear()
	{
		typed = String.Empty;
		Show();
	}

	public void SetTextAlignment(TextAnchor alignment)
	{
		GetComponent<Text>().alignment = alignment;
	}

	public void ShowCursor(bool cursor_enabled)
	{
		cursorOn = cursor_enabled;
		Show();
	}

	public void PlayAudio()
	{
		TypeAudio.Play();
	}

	void Show()
	{
		GetComponent<Text>().text = typed + (cursorOn ? "_" : String.Empty);
	}
}
