// The start: does the Unity player's part and no more. It sets the game up (scenes, resources, service settings), loads a
// scene, runs frames and reads the player's input as typed lines on standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Player
{
    public static class Player
    {
        /// <summary>
        /// A fresh player: the engine forgets everything, the game-server stand-in is started on loopback (once a process)
        /// and emptied, the code's service settings point at it, and the scenes are registered.
        /// </summary>
        public static void Setup()
        {
            Engine.Reset();
            ResetScriptStatics();
            string server = GameServer.Start().TrimEnd('/');
            GameServer.Reset();
            HotelServices.ServiceDomainURL = server + "/Hotel";
            HotelServices.ScreenshotsS3URL = server + "/screenshots/";
            Billing.ServiceDomainURL = server + "/Billing";
            Inventory.ServiceDomainURL = server + "/Inventory";
            Scores.ServiceDomainURL = server + "/Scores";
            Hotspot.ChatServiceURL = server + "/Chat/Chat.asmx";
            // The one constant address in the code (animation bundles) reaches the stand-in through the WWW host mapping.
            Engine.HostMap["assets.example"] = new Uri(server).Authority;
            // The Facebook stand-in: profile pictures from the game-server stand-in, and the test user's friends.
            FB.StandIn.PictureUrl = server + "/facebook/{0}/picture.png";
            Scenes.Friends();
            // What earlier sessions left on the game's server: the returning player's account and the crew's roster.
            Scenes.Accounts();
            Scenes.Register();
            Scenes.InstallBundles();
        }

        /// <summary>
        /// The scripts' static fields go back to their first values, as in a new process (tests run many players in one):
        /// each field is cleared and the type's initialiser runs again. The engine stand-in (it resets itself), the game
        /// server, compiler-made types and types holding a readonly mutable object are left alone.
        /// </summary>
        static unsafe void ResetScriptStatics()
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type type in typeof(global::Surreal).Assembly.GetTypes())
            {
                if ((type.Namespace ?? "").StartsWith("UnityEngine") || type == typeof(GameServer) || type.IsGenericTypeDefinition
                    || type.IsEnum || type.IsDefined(typeof(CompilerGeneratedAttribute), false)
                    || type.FullName.Contains("<"))
                    continue;
                FieldInfo[] fields = type.GetFields(statics).Where(f => !f.IsLiteral).ToArray();
                if (fields.Any(f => f.IsInitOnly && !f.FieldType.IsValueType && f.FieldType != typeof(string) && !f.FieldType.IsArray))
                    continue;
                foreach (FieldInfo f in fields)
                    if (!f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                // Reflection won't run a type initialiser twice; its code is called directly.
                if (type.TypeInitializer != null) ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
            }
        }

        /// <summary>Loads a scene (by name or build index) and runs its first frame.</summary>
        public static void Start(string scene)
        {
            int index = int.TryParse(scene, out int i) ? i : Engine.SceneIndex(scene);
            if (index < 0 || index >= Engine.Scenes.Count) throw new ArgumentException("No scene named " + scene);
            // A scene started by itself: the player is signed in with their avatar first, as start-up leaves them.
            if (!Scenes.StartUpScenes.Contains(Engine.Scenes[index].Name)) Scenes.ReturningPlayer();
            Engine.LoadScene(index);
            Engine.Frame();
        }

        public const string Help =
            "screen | click <label> | tap <x> <y> | drag/rdrag <x1> <y1> <x2> <y2> [frames] | scroll <amount> | key <KeyCode> | "
            + "hold <KeyCode> <frames> | type <text> | wait <frames> | look <yaw> <pitch> | quit";

        /// <summary>Carries out one typed line; false when the player quits.</summary>
        public static bool Execute(string line, TextWriter output)
        {
            line = line.Trim();
            if (line.Length == 0) { Engine.Frame(); return true; }
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "quit":
                case "exit":
                    return false;
                case "screen":
                    output.Write(Engine.Screen.Length == 0 ? "(nothing drawn)\n" : Engine.Screen);
                    return true;
                case "click":
                    if (!Engine.Click(rest)) { output.WriteLine("Nothing on the screen reads \"" + rest + "\"."); return true; }
                    Engine.Run(3);
                    return true;
                case "tap":
                    Engine.Tap(new Vector2(float.Parse(words[0], CultureInfo.InvariantCulture), float.Parse(words[1], CultureInfo.InvariantCulture)));
                    Engine.Run(3);
                    return true;
                case "drag":
                case "rdrag":
                    int steps = words.Length > 4 ? int.Parse(words[4]) : 10;
                    Engine.Drag(new Vector2(float.Parse(words[0], CultureInfo.InvariantCulture), float.Parse(words[1], CultureInfo.InvariantCulture)),
                        new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)), steps, verb == "drag" ? 0 : 1);
                    Engine.Run(steps + 3);
                    return true;
                case "scroll":
                    Engine.Scroll(float.Parse(rest, CultureInfo.InvariantCulture));
                    Engine.Run(2);
                    return true;
                case "key":
                    Engine.Press(Input.Parse(rest));
                    Engine.Run(3);
                    return true;
                case "hold":
                    int held = words.Length > 1 ? int.Parse(words[1]) : 1;
                    Engine.Press(Input.Parse(words[0]), held);
                    Engine.Run(held + 1);
                    return true;
                case "type":
                    Engine.Type(rest);
                    Engine.Run(1);
                    return true;
                case "look":
                    // The head turns (degrees right and down), as the headset's sensors would report it.
                    OVRManager.SetHeadPose(Vector3.zero, Quaternion.Euler(float.Parse(words[1], CultureInfo.InvariantCulture),
                        float.Parse(words[0], CultureInfo.InvariantCulture), 0f));
                    Engine.Run(1);
                    return true;
                case "wait":
                    Engine.Run(words.Length > 0 ? int.Parse(words[0]) : 1);
                    return true;
                default:
                    output.WriteLine(Help);
                    return true;
            }
        }

        public static int Main(string[] args)
        {
            Setup();
            // The player's preferences are kept on disk beside the build, as Unity keeps them (the last area, the tutorials seen).
            Engine.PrefsFile = Path.Combine(Application.dataPath, "PlayerPrefs.json");
            Start(args.Length > 0 ? args[0] : "0");
            Console.WriteLine(Help);
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!Execute(line, Console.Out)) break;
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine(e.Message + "\n" + Help);
                }
            }
            PlayerPrefs.Save();   // as Unity does on quitting
            return 0;
        }
    }
}
