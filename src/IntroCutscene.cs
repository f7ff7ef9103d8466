/*
 * Shows the intro cutscene only for a new game: when a saved level above 0 exists it loads the
 * game scene, otherwise it enables the tile, character and door renderers.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.SceneManagement;

public class IntroCutscene : MonoBehaviour 
{
	public TilemapRenderer tiles;
	public SpriteRenderer character;
	public SpriteRenderer door;

	// Use this for initialization
	void Start () 
	{
		ZPlayerPrefs.Initialize(SystemInfo.deviceUniqueIdentifier, "ZPLAYERPREFS_SALT_PLACEHOLDER");

		if (ZPlayerPrefs.GetInt("Current Level", 0, hacker_safe: true) > 0)
		{
			SceneManager.LoadScene("Game");
		}
		else 
		{
			tiles.enabled = true;
			character.enabled = true;
			door.enabled = true;
		}
	}

	// Update is called once per frame
	void Update () 
	{
	}
}
