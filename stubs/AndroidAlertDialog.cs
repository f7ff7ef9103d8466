// Stand-in for the Android Goodies plugin's alert dialog: it logs the dialog, and the start
// presses one of its buttons by its text, which runs that button's callback.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeadMosquito.AndroidGoodies
{
	public static class AndroidAlertDialog
	{
		static readonly Dictionary<string, Action> buttons = new Dictionary<string, Action>();

		public static void ShowMessageDialog(string title, string body, string positiveButtonText, Action onPositiveButtonClick, string negativeButtonText, Action onNegativeButtonClick, Action onDismiss)
		{
			Engine.Log("dialog: " + title + " / " + body + " [" + positiveButtonText + "] [" + negativeButtonText + "]");
			buttons.Clear();
			buttons[positiveButtonText] = onPositiveButtonClick;
			buttons[negativeButtonText] = onNegativeButtonClick;
		}

		public static bool Press(string buttonText)
		{
			if (!buttons.TryGetValue(buttonText, out Action onClick))
			{
				return false;
			}
			buttons.Clear();
			onClick();
			return true;
		}
	}
}
