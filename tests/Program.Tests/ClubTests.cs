/*
 * Drives the club scene frame by frame and checks what it shows: which songs the speaker plays,
 * that the disco light changes state, and that Oscar plays one of two idle clips. The first test
 * also matches each song change against the RPCs sent to the room. The second calls the private
 * song picker by reflection to check that it never repeats the previous pick.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class ClubTests
    {
        [Fact]
        public void ClubPlaysItsSongsThroughTheMasterTheLightStrobesAndTheCastMoves()
        {
            var game = new Game("club_surreal_vr");
            AudioSource speaker = GameObject.Find("Speaker1").GetComponent<AudioSource>();
            Light light = GameObject.Find("DiscoLight").GetComponent<Light>();
            Animation oscar = GameObject.Find("Avatars/Oscar").GetComponent<Animation>();
            var songs = new List<string>();
            var lightOn = new HashSet<bool>();
            bool oscarPlayed = false;
            // Each pass advances one frame, so 600 passes sample 600 frames.
            for (int i = 0; i < 600; i++)
            {
                game.Do("wait 1");
                // A name is added only when it differs from the last one recorded, so a song held
                // over many frames counts once. For example, clubsong1, clubsong1, clubsong2
                // records two entries.
                if (speaker.isPlaying && (songs.Count == 0 || songs.Last() != speaker.clip.name)) songs.Add(speaker.clip.name);
                lightOn.Add(light.enabled);
                oscarPlayed |= oscar.IsPlaying("bar_idle2") || oscar.IsPlaying("bar_idle3");
            }
            // The master client picks each song (never the same twice in a row) and tells the room; every speaker plays it
            // when the pick comes back, and picks again only when it has ended.
            Assert.True(songs.Count >= 3);
            Assert.Equal(new[] { "clubsong1", "clubsong2" }, songs.Distinct().OrderBy(s => s));
            // Each recorded song change must match one StringMaster RPC whose hashtable argument
            // at key 2 ends in the speaker's path.
            Assert.Equal(songs.Count, PhotonNetwork.SentRpcs.Count(r => r.method == "StringMaster" && ((string)((ExitGames.Client.Photon.Hashtable)r.args[0])[2]).EndsWith("/Speaker1")));
            // Both true and false were seen, so the light changed state at least once.
            Assert.Equal(2, lightOn.Count);
            Assert.True(oscarPlayed);
            Assert.Contains(game.Log, l => l.StartsWith("Found "));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheMastersNextSongIsNeverTheOneJustPlayed()
        {
            var game = new Game("club_surreal_vr");
            var speaker = GameObject.Find("Speaker1").GetComponent<NothingButClubSongs>();
            MethodInfo choose = typeof(NothingButClubSongs).GetMethod("ChooseASongClip", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int i = 0; i < 200; i++)
            {
                // This alternates 0 and 1. With two clips, a previous pick of 0 must yield 1, and
                // the reverse.
                int last = speaker.iLastRand = i % 2;
                choose.Invoke(speaker, new object[] { 0 });
                Assert.Equal(1 - last, speaker.iLastRand);
            }
        }
    }
}
