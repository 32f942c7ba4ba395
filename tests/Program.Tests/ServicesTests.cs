/*
 * Drives the hotel and score web services against the test GameServer. Each test starts a scene
 * and triggers requests, either through the UI (taps, clicks, an avatar's special command) or by
 * running a service coroutine with Run. It then checks the log, the screen, static fields of
 * HotelServices and Scores, and the requests GameServer recorded. GameServer.AnswerWith makes a
 * named endpoint answer with a status code and body, and that is how the error paths are reached.
 * Endpoints reduces each recorded request to the last segment of its path, so the order of calls
 * can be compared as plain names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// Stored with SetAvatar and expected back unchanged after GetAvatarJson.
        /// </summary>
        const string Avatar = "{\"name\":\"tess\",\"gender\":\"female\",\"role\":\"Player\"}";

        /// <summary>Runs one of the game's service coroutines as the game does (on a live script) until it is done.</summary>
        static void Run(Game game, IEnumerator routine)
        {
            // A coroutine needs a live MonoBehaviour to run on, here the scene's FBRouter. Run
            // does not wait for it to finish; it relies on 20 frames being enough for one request
            // and its answer.
            Object.FindObjectOfType<FBRouter>().StartCoroutine(routine);
            game.Do("wait 20");
        }

        /// <summary>
        /// For example, ".../Hotel/GetAvatar" gives "GetAvatar"; a path with no '/' gives -1 + 1 =
        /// 0 and is kept whole.
        /// </summary>
        static string[] Endpoints() { return GameServer.Requests.Select(r => r.Path.Substring(r.Path.LastIndexOf('/') + 1)).ToArray(); }

        [Fact]
        public void ClickingTheSamplePurchaseIsRefusedUnpaidAndBuyingRealsIsCancelled()
        {
            var game = new Game("samplepurchase");

            game.Do("tap 300 540");
            game.Do("wait 2");

            // The test account holds no Reals, so the debit fails and the code turns to buying
            // Reals, which the server's purchase step cancels.
            Assert.Contains("DebitUserBySKU -1", game.Log);
            Assert.Contains("Warning: DebitUserBySKU failed!  Trying to get more Reals", game.Log);
            Assert.Contains(game.Log, l => l.StartsWith("Warning: error on FB Buy User canceled the order"));
            // GetAvatar comes from the scene's start, before the tap.
            Assert.Equal(new[] { "GetAvatar", "DebitUserBySKU", "GetPurchaseToken" }, Endpoints());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheAvatarsBalanceCommandShowsTheBalanceAndBuyingRealsAnswersUnpaid()
        {
            var game = new Game("samplepurchase");
            var avatar = GameObject.Find("Avatars/" + global::Player.Scenes.TestUser).GetComponent<SurrealNavAgent>();

            // The balance command is served by GetActivitySummary, as the endpoint list below
            // shows.
            avatar.PerformSpecialCommand((int)SurrealNavAgent.SpecialStates.getbalance);
            game.Do("wait 30");
            Assert.Contains("Your current balance is 0 Reals", game.Screen);
            game.Do("click Buy 100 More Reals");
            game.Do("wait 30");

            Assert.Contains("Unable to retrieve your Reals balance at this time.  Please try again later.", game.Screen);
            Assert.Equal(new[] { "GetAvatar", "GetActivitySummary", "GetPurchaseToken" }, Endpoints());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheAvatarIsStoredAndReadBackAndGivenARoomOnADeck()
        {
            var game = new Game("samplepurchase");

            Run(game, HotelServices.SetAvatar(Avatar));
            // Clearing the local copy means the next step can only pass if GetAvatarJson fills it
            // from the server.
            HotelServices.AvatarJson = string.Empty;
            Run(game, HotelServices.GetAvatarJson(null));
            // The room lookup for the test user fills myDeck, myRoom and myVisitingRoom, and sets
            // the first level name in both AssetLoaderOptions and AssetBundleLoader.
            Run(game, HotelServices.GetOtherAvatarRoom(global::Player.Scenes.TestUser, null));

            Assert.Equal(Avatar, HotelServices.AvatarJson);
            Assert.Equal("PromenadeCorridorAft", HotelServices.myDeck.deckDetail.DeckType);
            Assert.Equal(new[] { "tess" }, HotelServices.myDeck.deckDetail.Rooms.Select(r => r.AvatarName));
            Assert.Equal("1", HotelServices.myRoom.RoomNumber);
            Assert.Equal("stateroomsingleinteriorpromenade", AssetLoaderOptions.FirstLevelNameStatic);
            Assert.Equal("stateroomsingleinteriorpromenade", AssetBundleLoader.FirstSceneName);
            Assert.Equal("1", HotelServices.myVisitingRoom.RoomNumber);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Turns (avatar, result) pairs into the score list of one played game for UploadScore.
        /// </summary>
        static List<Scores.Score> Played(params (string avatar, Scores.ScoreType type)[] results)
        {
            return results.Select(r => new Scores.Score(r.avatar, r.type)).ToList();
        }

        static string Board(string board, string text)
        {
            return GameObject.Find(board).transform.Find(text).GetComponent<TextMesh>().text;
        }

        [Fact]
        public void UploadedScoresComeBackFromTheServerBestFirstOnTheirCategorysBoard()
        {
            var game = new Game("leaderboards");
            // Eightball wins: anna 1 (first upload), bob 2 (second and third); losses do not show
            // in the score column. So the board reads BOB 2, then ANNA 1.
            Scores.UploadScore(Scores.Game.billiards, Scores.Category.eightball, Played(("anna", Scores.ScoreType.Wins), ("bob", Scores.ScoreType.Losses)));
            Scores.UploadScore(Scores.Game.billiards, Scores.Category.eightball, Played(("bob", Scores.ScoreType.Wins), ("anna", Scores.ScoreType.Losses)));
            Scores.UploadScore(Scores.Game.billiards, Scores.Category.eightball, Played(("bob", Scores.ScoreType.Wins)));
            Scores.UploadScore(Scores.Game.billiards, Scores.Category.threeball, Played(("carl", Scores.ScoreType.Wins)));
            game.Do("wait 5");

            Run(game, Scores.GetScores(Object.FindObjectOfType<Scores>(), string.Empty));

            // A successful fetch adds a key for the game alone next to each "game.category" key.
            Assert.Equal(new[] { "billiards", "billiards.eightball", "billiards.threeball" }, Scores.highScores.Keys);
            Assert.Equal("1.\n2.", Board("EightballTop10", "ListText_Rank"));
            Assert.Equal("BOB\nANNA", Board("EightballTop10", "ListText_Name"));
            Assert.Equal("2\n1", Board("EightballTop10", "ListText_Score"));
            Assert.Equal("CARL", Board("ThreeballTop10", "ListText_Name"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AServerErrorOnFetchingScoresKeepsTheBoards()
        {
            var game = new Game("leaderboards");
            GameServer.AnswerWith("GetScores", 500, "Server was unable to process request.");
            Scores.UploadScore(Scores.Game.billiards, Scores.Category.eightball, Played(("anna", Scores.ScoreType.Wins)));
            game.Do("wait 5");

            Run(game, Scores.GetScores(Object.FindObjectOfType<Scores>(), string.Empty));

            // With the fetch failing, only the key the upload put in stays, and the board keeps
            // ANNA.
            Assert.Equal(new[] { "billiards.eightball" }, Scores.highScores.Keys);
            Assert.Equal("ANNA", Board("EightballTop10", "ListText_Name"));
            Assert.Contains("GetScores", Endpoints());
        }

        [Fact]
        public void AServerErrorOnTheDemoCharactersOrAnUploadedScoreEndsTheServerTalk()
        {
            var game = new Game("leaderboards");
            GameServer.AnswerWith("GetAvailableDemoChars", 500, "Server was unable to process request.");
            GameServer.AnswerWith("UpdateScore", 500, "Server was unable to process request.");
            string demoChars = null;

            // As the avatar selection menu asks, then waits for the answer.
            Run(game, HotelServices.GetAvailableDemoChars((result, args) => demoChars = result, "yes"));
            // On a server error the callback gets an empty string, not null, and the server-talk
            // flag is cleared.
            Assert.Equal(string.Empty, demoChars);
            Assert.False(Hotspot.bServerTalkInProgress);

            Scores.UploadScore(Scores.Game.billiards, Scores.Category.eightball, Played(("anna", Scores.ScoreType.Wins)));
            game.Do("wait 5");
            Assert.Contains("UpdateScore", Endpoints());
            // A failed score upload must leave the flag false too.
            Assert.False(Hotspot.bServerTalkInProgress);
        }

        [Fact]
        public void TheLobbyBoardListsWhoIsPlayingInTheHall()
        {
            var game = new Game("leaderboards");
            Run(game, HotelServices.UpdateAvatarSessionActivity("breakers", "Billiards.8ball", "bob"));

            game.Do("wait 3000");
            var board = GameObject.Find("LobbyScores").transform;
            // SendMessage calls the board's click handler directly, with no tap.
            board.SendMessage("OnSurrealClick");
            game.Do("wait 30");

            // bob's one session counts as one 8ball player; nobody is in 3ball or just hanging
            // out.
            Assert.Contains("Label \"1 playing 8ball right now\\n0 playing 3ball right now\\n0 are just hanging out\\n", game.Screen);
            Assert.Contains("Label \"tester1\"", game.Screen);
            // The first row pairs this player with bob; the second row stays empty.
            Assert.Equal("tester1 bob", board.Find("Player1").GetComponent<TextMesh>().text + " " + board.Find("Opponent1").GetComponent<TextMesh>().text);
            Assert.Equal("", board.Find("Player2").GetComponent<TextMesh>().text);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheAvatarJsonIsKeptWhenTheAnswerIsAnError()
        {
            var game = new Game("samplepurchase");
            Run(game, HotelServices.SetAvatar(Avatar));
            GameServer.AnswerWith("GetAvatar", 500, "{\"error\":\"down\"}");

            Run(game, HotelServices.GetAvatarJson(null));

            // On an error answer the stored JSON is kept, the request is still marked complete,
            // and a warning is logged.
            Assert.Equal(Avatar, HotelServices.AvatarJson);
            Assert.True(HotelServices.bAvatarRequestComplete);
            Assert.Contains("Warning: Did not get Avatar Json", game.Log);
        }
    }
}
