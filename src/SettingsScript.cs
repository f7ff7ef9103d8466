/*
 * Shows and toggles a stored on/off setting whose default is 1. Each toggle saves it at once, and
 * Update rewrites the button label every frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsScript : MonoBehaviour
{
    public Text SolvedByButton;
    public int SolvedByEnabled;
    // Use this for initialization
    void Start()
    {
        ZPlayerPrefs.Initialize(SystemInfo.deviceUniqueIdentifier, "ZPLAYERPREFS_SALT_PLACEHOLDER");
        SolvedByEnabled = ZPlayerPrefs.GetInt("SolvedByEnabled", 1);
    }

    public void ToggleSolvedBy()
    {
        // Switches only between 0 and 1; any other stored value stays unchanged, but Save still
        // runs.
        switch(SolvedByEnabled)
        {
            case 0:
                SolvedByEnabled = 1;
                ZPlayerPrefs.SetInt("SolvedByEnabled",1);
                break;
            case 1:
                SolvedByEnabled = 0;
                ZPlayerPrefs.SetInt("SolvedByEnabled", 0);
                break;
        }
        ZPlayerPrefs.Save();
    }

    public void ExitSettings()
    {
        SceneManager.LoadScene("Game");
    }

    // Update is called once per frame
    void Update()
    {
        // Values other than 0 or 1 leave the label text as it was.
        switch(SolvedByEnabled)
        {
            case 0:
                SolvedByButton.text = ">Solved by disabled";
                break;
            case 1:
                SolvedByButton.text = ">Solved by enabled";
                break;
        }
    }

    public void OpenPrivacyUrl()
    {
        string privacyURL = "https://www.dranotro.co.uk/privacy-policy/";
        Application.OpenURL(privacyURL);
    }
}
