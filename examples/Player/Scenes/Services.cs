// Scenes of the game's web services (no code loads them: they hold scripts whose own scenes are missing). Both have a
// signed-in player, as start-up leaves one: FBRouter's own login bypass signs in the test user the loader options name.
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        public const string TestUser = AvatarPlayerName;

        // The sample purchase: a box that debits a SKU when clicked (SamplePurchaseScript, "tap 300 540"), and the player's
        // avatar, whose menu command (SurrealNavAgent.PerformSpecialCommand) asks for the Reals balance.
        [Scene("samplepurchase", 120)]
        static void SamplePurchase()
        {
            Hub();
            SignedIn();
            MainCamera(new Vector3(0f, 1f, -5f));
            GameObject item = GameObject.CreatePrimitive(PrimitiveType.Cube);
            item.name = "SamplePurchase";
            item.transform.position = new Vector3(-2.5f, 0f, 0f);
            item.AddComponent<SamplePurchaseScript>();
            var avatar = new GameObject(TestUser);
            avatar.transform.parent = new GameObject("Avatars").transform;
            avatar.AddComponent<SurrealNavAgent>().enabled = false;
        }

        // Leaderboards: the billiards scores (Scores fetches them once in a room) drawn by two boards, and the lobby's
        // activity board, which counts who is in the billiards hall ("breakers") and who plays whom.
        [Scene("leaderboards", 121)]
        static void Leaderboards()
        {
            Hub();
            Network();
            SignedIn();
            new GameObject("Scores").AddComponent<global::Scores>().game = global::Scores.Game.billiards;
            ScoreBoard("EightballTop10", HighScoreDisplay.ScoreBoardId.billiards_eightball);
            ScoreBoard("ThreeballTop10", HighScoreDisplay.ScoreBoardId.billiards_threeball);
            var lobby = new GameObject("LobbyScores").AddComponent<LobbyScoresDisplay>();
            lobby.ScoresCategory = "breakers";
            lobby.DisplayPrefix = "playing";
            lobby.TitleTextMesh = Text(lobby.gameObject, "Title");
            lobby.TitleTextMesh.text = "Breakers";
            lobby.ScoreCounterTextMeshes = new[] { Text(lobby.gameObject, "8ball"), Text(lobby.gameObject, "3ball"), Text(lobby.gameObject, "inhall") };
            lobby.Players = new[] { Text(lobby.gameObject, "Player1"), Text(lobby.gameObject, "Player2"), Text(lobby.gameObject, "Player3") };
            lobby.Opponents = new[] { Text(lobby.gameObject, "Opponent1"), Text(lobby.gameObject, "Opponent2"), Text(lobby.gameObject, "Opponent3") };
        }

        static void SignedIn()
        {
            if (Object.FindObjectOfType<FBRouter>() == null)
                new GameObject("FBRouter").AddComponent<FBRouter>();
            new GameObject("AssetLoaderOptions").AddComponent<AssetLoaderOptions>().TestUser = TestUser;
        }

        /// <summary>A board with the wins of a score table: its texts, the camera that renders them and the surface shown.</summary>
        static void ScoreBoard(string name, HighScoreDisplay.ScoreBoardId id)
        {
            var board = new GameObject(name);
            foreach (string text in new[] { "TitleText", "ListText_Rank", "ListText_Name", "ListText_Score", "ListTextHilite_Rank", "ListTextHilite_Name", "ListTextHilite_Score" })
                Text(board, text);
            new GameObject("BackgroundForRendering").transform.parent = board.transform;
            var camera = new GameObject("Camera");
            camera.transform.parent = board.transform;
            camera.AddComponent<Camera>().enabled = false;
            var surface = new GameObject("BackgroundForGeneratedTexture");
            surface.transform.parent = board.transform;
            surface.AddComponent<MeshRenderer>();
            var display = board.AddComponent<HighScoreDisplay>();
            display.scoreBoardId = id;
            display.scoreType = global::Scores.ScoreType.Wins;
        }

        static TextMesh Text(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go.AddComponent<TextMesh>();
        }
    }
}
