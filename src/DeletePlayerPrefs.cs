/*
 * Erases all saved PlayerPrefs entries once, when the object starts.
 */
using UnityEngine;

public class DeletePlayerPrefs : MonoBehaviour 
{
	void Start () 
	{
		PlayerPrefs.DeleteAll ();
	}

	void Update () 
	{
	}
}
