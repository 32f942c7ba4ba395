// The start: does the Unity player's part and no more. It sets the game up (scenes, resources, service settings), loads a
// scene, runs frames and reads the player's input as typed lines on standard input.
using System;
using System.Collections.Generic;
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
            // The scenes' floors (on the game's floor layer) are where the navigation mesh was baked.
            Engine.NavMeshLayers = 1 << SurrealNavAgent.ciLayerFloor;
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
            // A scene started by itself: the player is signed in with their avatar first, as start-up leaves them (unless a
            // test's set-up has signed another player in).
            if (!Scenes.StartUpScenes.Contains(Engine.Scenes[index].Name) && string.IsNullOrEmpty(HotelServices.AvatarJson))
                Scenes.ReturningPlayer();
            Engine.LoadScene(index);
            Engine.Frame();
        }

        public const string Help =
            "screen | click <label> | tap <x> <y> | drag/rdrag <x1> <y1> <x2> <y2> [frames] | scroll <amount> | key <KeyCode> | "
            + "hold <KeyCode> <frames> | type <text> | wait <frames> | look <yaw> <pitch> | room | join <name> | leave <name> | "
            + "show <object> | quit";

        /// <summary>The last of PhotonNetwork.SentRpcs that `room` printed.</summary>
        static PhotonNetwork.SentRpc roomSeen;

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
                    // The head turns (degrees right and down), as the headset's (or the Cardboard phone's) sensors would report it.
                    Quaternion pose = Quaternion.Euler(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[0], CultureInfo.InvariantCulture), 0f);
                    OVRManager.SetHeadPose(Vector3.zero, pose);
                    Cardboard.SetHeadPose(pose);
                    Engine.Run(1);
                    return true;
                case "wait":
                    Engine.Run(words.Length > 0 ? int.Parse(words[0]) : 1);
                    return true;
                case "room":
                    Room(output);
                    return true;
                case "join":
                case "leave":
                    // Another client of the room (the other player's game is not here): it comes in with its avatar, or goes.
                    if (!PhotonNetwork.inRoom) { output.WriteLine("Not in a room."); return true; }
                    PhotonPlayer other = PhotonNetwork.otherPlayers.FirstOrDefault(p => p.name == rest);
                    if ((other != null) == (verb == "join")) { output.WriteLine(rest + (other != null ? " is" : " is not") + " in the room."); return true; }
                    if (other == null)
                        PhotonNetwork.AddRemotePlayer(rest).SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "avi", Scenes.AvatarJson(rest, "female") } });
                    else PhotonNetwork.RemoveRemotePlayer(other);
                    Engine.Run(3);
                    return true;
                case "show":
                    Show(rest, output);
                    return true;
                default:
                    output.WriteLine(Help);
                    return true;
            }
        }

        /// <summary>The room as the server holds it, and what this client sent to the room since the last call, a line per RPC
        /// method (or instantiated prefab) and target: how many, and the last arguments.</summary>
        static void Room(TextWriter output)
        {
            Room room = PhotonNetwork.room;
            if (room == null) { output.WriteLine("Not in a room (" + PhotonNetwork.connectionStateDetailed + ")."); return; }
            output.WriteLine("Room \"" + room.name + "\", properties: " + string.Join(", ", room.customProperties.Keys));
            foreach (PhotonPlayer p in PhotonNetwork.playerList)
                output.WriteLine("  player " + p + (p.isLocal ? " (this client)" : "") + (p.isMasterClient ? " (master)" : "") + ", properties: "
                    + string.Join(", ", p.customProperties.Keys));
            var sent = PhotonNetwork.SentRpcs.Skip(PhotonNetwork.SentRpcs.IndexOf(roomSeen) + 1).ToList();
            output.WriteLine("Sent since the last room:" + (sent.Count == 0 ? " nothing" : ""));
            foreach (var group in sent.GroupBy(r => (r.method == "Instantiate" ? "Instantiate " + r.args[0] : r.method) + " to " + (r.to == null ? "others" : r.to.ToString())))
                output.WriteLine("  " + group.Key + " x" + group.Count() + ", last (" + string.Join(", ", group.Last().args.Skip(group.Last().method == "Instantiate" ? 1 : 0).Select(Text)) + ")");
            roomSeen = PhotonNetwork.SentRpcs.LastOrDefault();
        }

        /// <summary>A value as it would go over the network, in a line.</summary>
        static string Text(object value)
        {
            switch (value)
            {
                case null: return "null";
                case string s: return "\"" + s + "\"";
                case float f: return f.ToString("0.###", CultureInfo.InvariantCulture);
                case double d: return d.ToString("0.###", CultureInfo.InvariantCulture);
                case Quaternion q: return "Euler" + q.eulerAngles;
                case System.Collections.IDictionary d: return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => Text(k) + ": " + Text(d[k]))) + "}";
                case System.Collections.IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Select(Text)) + "]";
                default: return value.ToString();
            }
        }

        /// <summary>A 3D object as the editor's scene view and inspector show it: found as GameObject.Find finds it, or inactive
        /// by the same name or path.</summary>
        static void Show(string name, TextWriter output)
        {
            string path = name.TrimStart('/');
            GameObject go = GameObject.Find(name) ?? Engine.AllGameObjects().FirstOrDefault(g => path.Contains("/")
                ? PathOf(g.transform) == path || !name.StartsWith("/") && PathOf(g.transform).EndsWith("/" + path) : g.name == name);
            if (go == null) { output.WriteLine("No object named " + name + "."); return; }
            Transform t = go.transform;
            output.WriteLine("/" + PathOf(t) + ": " + (go.activeInHierarchy ? "active" : go.activeSelf ? "active, in an inactive parent" : "inactive")
                + ", position " + t.position + ", rotation " + t.eulerAngles + ", scale " + t.localScale);
            output.WriteLine("  components: " + List(go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name
                + ((c as Behaviour)?.enabled == false || (c as Renderer)?.enabled == false || (c as Collider)?.enabled == false ? " (off)" : ""))));
            TextMesh mesh = go.GetComponent<TextMesh>();
            GUIText label = go.GetComponent<GUIText>();
            if (mesh != null || label != null) output.WriteLine("  text " + Text(mesh != null ? mesh.text : label.text).Replace("\n", "\\n"));
            AudioSource sound = go.GetComponent<AudioSource>();
            if (sound != null && sound.clip != null) output.WriteLine("  sound " + sound.clip.name + (sound.isPlaying ? ", playing" : ", not playing"));
            Texture texture = go.GetComponent<Renderer>()?.sharedMaterial?.mainTexture;
            if (texture != null) output.WriteLine("  texture " + texture.name);
            output.WriteLine("  children: " + List(t.Cast<Transform>().Select(c => c.name + (c.gameObject.activeSelf ? "" : " (inactive)"))));
            Animator animator = go.GetComponent<Animator>();
            if (animator != null)
                output.WriteLine("  animator: " + List(animator.ParameterValues.OrderBy(p => p.Key).Select(p => p.Key + "=" + Text(p.Value))));
        }

        static string List(IEnumerable<string> items) { string list = string.Join(", ", items); return list.Length > 0 ? list : "none"; }

        static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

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
