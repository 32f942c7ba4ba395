/*
 * Keeps a static, per-game table of score leaderboards fetched from a web service and uploads
 * match results to it. Awake records the instance that runs upload coroutines, and Start waits
 * until Hotspot.bInRoom before the first GetScores. GetScores and the upload coroutine both send a
 * GET with the auth token and avatar name in the query, and both raise
 * Hotspot.bServerTalkInProgress for the request. Each stores its reply either as a full
 * replacement of highScores or as a single game entry, and either way highScoresVersion is bumped
 * so readers can tell the table changed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using System;

public class Scores : MonoBehaviour
{
    /// <summary>
    /// Game and Category values go into query strings through string concatenation, which writes
    /// the member name, so renaming a member changes what is sent.
    /// </summary>
    public enum Game { facebook,
        billiards,
        bowling,
        chess,
        checkers,
        bar
    };

	public enum Category { threeball,
		eightball,
        nobumpers,
        bumpers,
        bartapchamp,
        barflychamp,
        bartipchamp,
        whiskeychamp,
        beerchamp,
        martinichamp,
        bargenerous
    };

    public enum ScoreType { Wins = 0, Losses, Draws, Forfeits, ELO, HighScore }

    public Game game;

    public static Game sGame;
    public static string ServiceDomainURL = "https://scores.example/Scores";
    public static string ServiceName = "Scores.asmx";

    static Scores singleton;

    public const int scoreAvatarCreated = 50;
    public const int scoreAvatarShared = 100;

    void Awake()
    {
        singleton = this;
    }

    System.Collections.IEnumerator Start()
    {
        while (!Hotspot.bInRoom) {
            yield return new WaitForSeconds(0.1f);
        }
        yield return StartCoroutine(GetScores(this, string.Empty));
    }

    static Dictionary<string, HighScore> mHighScores = new Dictionary<string, HighScore>();
    /// <summary>
    /// Assigning through this setter bumps highScoresVersion; changing an entry of the dictionary
    /// in place does not, so that code must bump it itself, as CoRoutine_UploadScore does.
    /// </summary>
    public static Dictionary<string, HighScore> highScores { get { return mHighScores; } set { highScoresVersion++; mHighScores = value; } }
    static int mHighScoresVersion = 0;
    public static int highScoresVersion { get { return mHighScoresVersion; } private set { mHighScoresVersion = value; } }

    public class HighScore
    {
        public string Game;
        public Dictionary<string, int> Winners;
        public Dictionary<string, int> Losers;
        public Dictionary<string, int> Drawers;
        public Dictionary<string, int> Forfeiters;
        public Dictionary<string, int> ELOScorers;
        public Dictionary<string, int> HighScorers;

        public HighScore()
        {
            Game = string.Empty;
            Winners = new Dictionary<string, int>();
            Losers = new Dictionary<string, int>();
            Drawers = new Dictionary<string, int>();
            Forfeiters = new Dictionary<string, int>();
            ELOScorers = new Dictionary<string, int>();
            HighScorers = new Dictionary<string, int>();
        }

        /// <summary>
        /// Maps each ScoreType to its name-to-value dictionary. The default branch is reached only
        /// for an integer cast outside the enum, and it falls back to HighScorers for both reading
        /// and writing.
        /// </summary>
        public Dictionary<string, int> this[ScoreType scoreType]
        {
            get
            {
                switch (scoreType)
                {
                    case ScoreType.Wins: return Winners;
                    case ScoreType.Losses: return Losers;
                    case ScoreType.Draws: return Drawers;
                    case ScoreType.Forfeits: return Forfeiters;
                    case ScoreType.ELO: return ELOScorers;
                    case ScoreType.HighScore: return HighScorers;
                    default:
                        Debug.LogError("well, this is weird...");
                        return HighScorers;
                }
            }
            set
            {
                switch (scoreType)
                {
                    case ScoreType.Wins: Winners = value;
                        break;
                    case ScoreType.Losses: Losers = value;
                        break;
                    case ScoreType.Draws: Drawers = value;
                        break;
                    case ScoreType.Forfeits: Forfeiters = value;
                        break;
                    case ScoreType.ELO: ELOScorers = value;
                        break;
                    case ScoreType.HighScore: HighScorers = value;
                        break;
                    default:
                        Debug.LogError("well, this is weird...");
                        HighScorers = value;
                        break;
                }
            }
        }
    }

    public class Score
    {
        /// <summary>
        /// A parameterless Score defaults to type HighScore with a score of 0.
        /// </summary>
        public Score()
        {
            Avatar = string.Empty;
            score = 0;
            scoreType = ScoreType.HighScore;
        }

        public Score(string avatarName, ScoreType scoreType)
        {
            this.Avatar = avatarName;
            score = 0;
            this.scoreType = scoreType;
        }

        public string Avatar { get; set; }
        public int score { get; set; }
        public ScoreType scoreType { get; set; }
    }

    public class GameScore
    {
        public GameScore()
        {
            Scorers = new List<Score>();
        }

        public List<Score> Scorers { get; set; }
    }

	/// <summary>
	/// The game comes from the given component, or from the static sGame when scores is null;
	/// gameType goes out as Type, and Start sends an empty one.
	/// </summary>
	public static IEnumerator GetScores(Scores scores, string gameType) {
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;

		string sURL = ServiceDomainURL + "/" + ServiceName + "/GetScores?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&AvatarName=" + GetAvatarName();
		if (scores != null) {
			sURL += "&Game=" + scores.game;
		}
		else {
			sURL += "&Game=" + sGame;
		}
		sURL += "&Type=" + gameType;

		WWW w = new WWW(sURL);
        yield return w;
        // A transport error is only logged; the reply text is still handled below.
        if (w.error != null)
        {
            Debug.LogWarning("Error on GetScores " + w.error);
		}
		if (w.text != string.Empty) {
			sReturn = w.text;
			// If deserializing fails, highScores keeps its previous contents and version.
			try {
				highScores = JsonReader.Deserialize<Dictionary<string, HighScore>>(sReturn);
                PrintDownloadedHs(highScores);
			}
			catch {
				Debug.LogError("got error deserializing scores " + sReturn + " at " + System.DateTime.Now);
			}
		} 
		Hotspot.bServerTalkInProgress = false;
	}

    static void PrintDownloadedHs(Dictionary<string, HighScore> highScores)
    {
    }

    /// <summary>
    /// Depends on singleton having been set by a Scores Awake; any exception from starting the
    /// coroutine, such as a NullReferenceException when no instance exists, is discarded.
    /// </summary>
    public static void UploadScore(Game game, Category category, List<Score> playersWithScores) {
        try {
            singleton.StartCoroutine(CoRoutine_UploadScore(game, category, playersWithScores));
        } catch {
        }
    }

	public static IEnumerator CoRoutine_UploadScore(Game game, Category category, List<Score> playersWithScores) {
		L.i("CoRoutine_UploadScore...");
		GameScore gameScore = new GameScore();
		gameScore.Scorers = playersWithScores;
        L.i("CoRoutine_UploadScore..2.");
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;

		L.i("CoRoutine_UploadScore...3");
		string sToken = FBRouter.fbAuth.authResponse.accessToken;
		string sURL = ServiceDomainURL + "/" + ServiceName + "/UpdateScore?AuthToken=" + sToken + "&AvatarName=" + GetAvatarName();
		sURL += "&Game=" + game;
		sURL += "&Type=" + category;
		// The scores travel as JSON inside the query string, wrapped in a GameScore object with a
		// Scorers list.
		sURL += "&PlayersJson=" + JsonWriter.Serialize(gameScore);
		// The logged copy has the token replaced by "***"; the request itself uses sURL unchanged.
		string sLogURL = string.IsNullOrEmpty(sToken) ? sURL : sURL.Replace(sToken, "***");
		L.i("Uploading scores: " + sLogURL);
		Debug.LogWarning("URL1: " + sLogURL);

		WWW w = new WWW(sURL);
        yield return w;
        if (w.error != null)
        {
            Debug.LogWarning("Error on GetScores " + w.error);
		}
		if (w.text != string.Empty) {
			sReturn = w.text;
            L.i("Scores WS returned: " + sReturn);
			try {
				HighScore hs = JsonReader.Deserialize<HighScore>(sReturn);
				// The reply is read as one HighScore, which replaces or adds the entry keyed by
				// its Game name.
				highScores[hs.Game] = hs;
				highScoresVersion++;
			}
			catch {
				Debug.LogError("got error deserializing uploaded score reply " + sReturn + " at " + System.DateTime.Now);
			}
		}

		Hotspot.bServerTalkInProgress = false;
	}

    public static string overriddenAvatarName = null;

    static string GetAvatarName()
    {
		// Any non-null override takes the place of the userID from FBRouter's auth response.
		if (overriddenAvatarName != null) { return overriddenAvatarName; }
        return FBRouter.fbAuth.authResponse.userID;
    }

    public string TestUpdateScores(Game game, string Type)
    {
        List<Score> highScores = new List<Score>();
        // Builds ten entries named "player10" to "player19", with Wins for even i and Losses for
        // odd i, all with score 0, and uploads them as eightball regardless of the Type argument.
        for (int i = 0; i < 10; i++)
        {
            Score score = new Score();
            score.Avatar = "player1" + i.ToString();
            score.scoreType = (i % 2 == 0 ? ScoreType.Wins : ScoreType.Losses);
            highScores.Add(score);
        }

        singleton.StartCoroutine(Scores.CoRoutine_UploadScore(game, Category.eightball, highScores));
        return string.Empty;
    }
}
