// Stand-in for Unity's Social API and the leaderboard service behind it: it keeps the scores
// reported to it while the game runs and answers on a later frame, as a service would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IScore
	{
		long value { get; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class Score : IScore
		{
			public long value { get; set; }
		}

		static readonly Dictionary<string, List<IScore>> boards = new Dictionary<string, List<IScore>>();

		static List<IScore> Board(string leaderboardID)
		{
			if (!boards.ContainsKey(leaderboardID))
			{
				boards[leaderboardID] = new List<IScore>();
			}
			return boards[leaderboardID];
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Board(board).Add(new Score { value = score });
			Engine.later.Add(() => callback(true));
		}

		public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			IScore[] scores = Board(leaderboardID).ToArray();
			Engine.later.Add(() => callback(scores));
		}
	}
}
