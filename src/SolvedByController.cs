/*
 * Reports a level to the leaderboard and, once the report answers (whatever its success), loads
 * that board and stores in SolvedBy, as text, how many scores are above the level. The textUpdate
 * flag is read only when the scores arrive, not when posting.
 */
using System;
using System.Linq;
using UnityEngine;

// How many players have passed the current floor, from the game's leaderboard
public class SolvedByController : MonoBehaviour
{
	public string LeaderboardId = "solved_by";
	public string SolvedBy = String.Empty;

	private bool textUpdate;

	public void PostScore(int level)
	{
		if (ZPlayerPrefs.GetInt("SolvedByEnabled", 1) == 0)
		{
			return;
		}

		Social.ReportScore(level, LeaderboardId, success =>
		{
			Social.LoadScores(LeaderboardId, scores =>
			{
				if (textUpdate)
				{
					SolvedBy = scores.Count(score => score.value > level).ToString();
				}
			});
		});
	}

	public void setBaseString()
	{
		SolvedBy = String.Empty;
	}

	public void enableTextUpdate(bool enabled)
	{
		textUpdate = enabled;
	}
}
