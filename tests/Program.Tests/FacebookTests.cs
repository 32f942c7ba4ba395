using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class FacebookTests
    {
        [Fact]
        public void TheTestUserWithAPartnerReadsTheFriendsInvitesThemAndHearsBack()
        {
            var game = StartUpTests.Started();
            Assert.Equal("tester1", FBRouter.fbAuth.authResponse.userID);
            Assert.Equal("TestPartner", FBRouter.FacebokIdentity.significant_other.name);
            // The player's friends (the Player gives them), and one who doesn't play.
            FB.StandIn.Friends.Add(new FB.StandIn.Friend { Id = "10000002", Name = "Sample Friend 4", IsAppUser = false });
            // As a stateroom door's sign asks (UserDoorSigns.Awake).
            GameObject.Find("FBRouter").GetComponent<FBRouter>().GetFBFriends();
            // The added friend comes last in the full list, after the three supplied friends and
            // the partner.
            Assert.Equal(new[] { "Sample Friend 1", "Sample Friend 2", "Sample Friend 3", "TestPartner", "Sample Friend 4" },
                FBRouter.FBFriendsList.data.Select(f => f.name));
            // Only four ids appear here: the added friend's id is absent because he is not an app
            // user, so the playing list filters on that flag.
            Assert.Equal(new[] { "100000000000011", "100000000000012", "100000000000013", "100000000000001" }, FBRouter.FBPlayingFriendsList.data.Select(f => f.uid));

            Application.LoadLevel("FBTests");
            game.Do("wait 10");
            // Ten frames after the FBTests scene loads, the invite response receiver has logged
            // its message.
            Assert.Contains(game.Log, line => line.Contains("In FBINviteResponseREceiver"));
            // As a stateroom door's lock invites the friend on its plate (RoomRoulette).
            List<string> invited = null;
            // The callback must have run by the time this call returns, since invited is checked
            // on the very next line.
            FBRouter.FBInviteFriends(true, "Come Sail With Us", "Join me on the ship", new[] { "100000000000011" },
                new FBRouter.FBAppRequestUserData { data = "RoomInvite" }, (done, ids) => invited = ids);
            Assert.Equal(new[] { "100000000000011" }, invited);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AnAchievementAFeedItemAScoreAndAScreenshotArePosted()
        {
            var game = StartUpTests.Started();
            FBRouter.PublishAchievement("gonecruising");
            FBRouter.PublishFeedUpdate(string.Empty, "https://apps.facebook.com/examplegames", "Cruising", "on Surreal", "At sea", "", "", "", "", "");
            FBRouter.PublishScores(42);
            Assert.Contains(game.Log, line => line.Contains("Publish AchievementHandler"));
            Assert.Contains(game.Log, line => line.Contains("Publish feed handler"));
            Assert.Contains(game.Log, line => line.Contains("Publish Scores Handler"));

            // As the menu's screenshot does, then as the TV asks for the scene's screenshot.
            var hub = Object.FindObjectOfType<Surreal>();
            // The coroutines run on the Surreal component, and each five-frame wait gives them
            // time to finish before their results are read.
            hub.StartCoroutine(HotelServices.ScreenshotUploadToAmazonS3(true, false, true));
            game.Do("wait 5");
            hub.StartCoroutine(HotelServices.GetS3ScreenshotURL("greathall"));
            game.Do("wait 5");
            // The fetched scene screenshot URL must lie under the screenshots base URL.
            Assert.StartsWith(HotelServices.ScreenshotsS3URL, HotelServices.S3URL);
            var shot = new WWW(HotelServices.S3URL);
            game.Do("wait 1");
            // A full-screen capture is expected, so the texture width equals the screen width.
            Assert.Equal(Screen.width, shot.texture.width);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void DoorPlatesShowTheFriendsPhotos()
        {
            var game = new Game("FBTests");
            game.Do("wait 10");
            FBImageSetter plate = GameObject.Find("UserDoorSign_001/door_name_tag").GetComponent<FBImageSetter>();
            Assert.Equal("10000001", plate.FBImageID);
            Assert.True(plate.bImageSet);
            Assert.NotNull(plate.GetPicture());
            // The plate's picture must be the very object cached under its id, not an equal copy.
            Assert.Same(plate.GetPicture(), UserDoorSigns.FriendDoorImages["10000001"]);
            Assert.Empty(Engine.Errors);
        }
    }
}
