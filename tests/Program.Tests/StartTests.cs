/*
 * Checks that scene 0's button loads the logo loader as level 1, logs both loading steps, and
 * raises no engine errors.
 */
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstSceneButtonLoadsTheLogoLoader()
        {
            var game = new Game("0");
            Assert.Contains("Button \"Load logoloader\"", game.Screen);

            Assert.Equal("", game.Do("click Load logoloader"));

            Assert.Contains("Looading logoloader....1", game.Log);
            Assert.Contains("Looading logoloader....2", game.Log);
            Assert.Equal(1, Application.loadedLevel);
            Assert.Empty(Engine.Errors);
        }
    }
}
