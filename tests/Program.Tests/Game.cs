// Runs the game as the Player joins it: a fresh player, a scene loaded through its builder, typed input, the log captured.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public class Game
    {
        public readonly List<string> Log = new List<string>();

        /// <summary>A fresh player starts the scene; setUp runs first on the fresh player (a device plugged in, say).</summary>
        public Game(string scene, Action setUp = null)
        {
            global::Player.Player.Setup();
            UnityEngine.Random.seed = 1;   // the same draws each run (spawn spots, NPC picks), so a fixed tap lands where it did
            Engine.Log = Log.Add;
            setUp?.Invoke();
            global::Player.Player.Start(scene);
        }

        /// <summary>Types a line as the player would; returns what the Player printed.</summary>
        public string Do(string line)
        {
            var output = new StringWriter();
            Assert.True(global::Player.Player.Execute(line, output));
            return output.ToString();
        }

        public string Screen { get { return Engine.Screen; } }

        /// <summary>Runs frames, at most that many, until the condition holds; whether it holds.</summary>
        public bool Until(Func<bool> done, int frames = 1500)
        {
            for (int i = 0; i < frames && !done(); i++) Do("wait 1");
            return done();
        }
    }
}
