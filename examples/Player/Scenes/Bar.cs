// The bar (whitecaps, a lounge of the ship; no code names the bar's own scene), the casino with its dealers and the club
// with its music, as the bar, dealer and club scripts look them up.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The bartender NPC the bar's role selector casts (what the avatar loader makes of this JSON).</summary>
        public const string BartenderJson = "{\"name\":\"barry1\",\"gender\":\"male\",\"role\":\"Bartender\",\"heritage\":\"base\"}";

        // The bar: a counter tagged for the bartender, its props, the serving points behind it and the stools before it. The
        // bartender is cast at the serving point before the first stool.
        [Scene("whitecaps", 112)]
        static void WhiteCaps()
        {
            Hub();
            Network();
            SignedIn();
            Hands();
            MainCamera(new Vector3(0f, 1.7f, -5f)).gameObject.AddComponent<PhatRobit.SimpleRpgCamera>();
            new GameObject("Scores").AddComponent<Scores>().game = Scores.Game.bar;
            Bundle0();
            // The bar's catalogue in the web-services stand-in (no file prices a drink: the Player's are 5 Reals each).
            GameServer.Stock("whitecaps", ("beer", 5), ("martini", 5), ("whiskey", 5));

            Transform colliders = Child(GameObject.Find("LocationManager").transform, "whitecaps_colliders", Vector3.zero);
            Child(colliders, "floor", new Vector3(0f, -0.05f, 0f)).gameObject.AddComponent<BoxCollider>().size = new Vector3(20f, 0.1f, 20f);
            Transform barset = Child(colliders, "barset_1", Vector3.zero);
            GameObject counter = Child(barset, "bar_table_000", new Vector3(0f, 0.55f, 0f)).gameObject;
            counter.tag = "bartender";
            counter.layer = 24;
            counter.transform.localScale = new Vector3(4f, 1.1f, 0.8f);
            counter.AddComponent<BoxCollider>();
            counter.AddComponent<MeshRenderer>();

            // The props the bartender pours from: a beer bottle, a martini glass and a small (whiskey) glass.
            Transform props = Child(barset, "bartender_props", Vector3.zero);
            props.gameObject.AddComponent<Animator>();
            props.gameObject.SetActive(false);
            foreach (string[] drink in new[] { new[] { "beer_global", "beerBottle" }, new[] { "martini_global", "martiniGlass" }, new[] { "smallglass_global", "smallGlass" } })
                Child(Child(props, drink[0], new Vector3(0f, 1.2f, 0.2f)), drink[1], Vector3.zero).gameObject.AddComponent<MeshRenderer>();

            for (int i = 1; i <= 2; i++)
            {
                float x = i == 1 ? -1f : 1f;
                Child(barset, "ServingPoint_" + i, new Vector3(x, 0f, 0.9f)).gameObject.layer = 11;
                GameObject stool = Child(barset, "barstool_" + i, new Vector3(x, 0.4f, -0.9f)).gameObject;
                stool.layer = SurrealNavAgent.ciLayerBarStool;
                stool.AddComponent<BoxCollider>();
            }

            // The lounge's second bar, left without a bartender (its spot casts nobody): its props are put away.
            Transform barset2 = Child(colliders, "barset_2", new Vector3(8f, 0f, 0f));
            Child(Child(barset2, "bartender_props", Vector3.zero), "beer_global", new Vector3(0f, 1.2f, 0.2f)).gameObject.AddComponent<MeshRenderer>();
            Child(barset2, "bartender", new Vector3(0f, 0f, 0.9f)).gameObject.AddComponent<PropsPositioner>();

            var bartender = new GameObject("BartenderSpot").AddComponent<SurrealNPCRoleSelector>();
            bartender.transform.position = new Vector3(-1f, 0f, 0.9f);
            bartender.Role = SurrealNPCRoleSelector.NPCRoles.Bartender;
            bartender.NPCName = "barry1";
            bartender.gender = "male";
            bartender.Json = BartenderJson;
            new GameObject("BartenderClips").AddComponent<BartenderClips>();
        }

        // The casino: a table for each game, tagged with the game, its props beside it, and its dealer cast behind it.
        [Scene("casino", 113)]
        static void Casino()
        {
            Hub();
            Network();
            SignedIn();
            MainCamera(new Vector3(0f, 1.7f, -6f));
            Transform tables = new GameObject("CasinoTables").transform;
            string[] games = { "poker", "blackjack", "roulette", "craps" };
            for (int i = 0; i < games.Length; i++)
            {
                var position = new Vector3(i * 4f - 6f, 0f, 0f);
                GameObject table = Child(tables, games[i] + "_table", position).gameObject;
                table.tag = games[i];
                Child(tables, games[i] + "_table_props", position).gameObject.AddComponent<Animator>();
                string role = char.ToUpper(games[i][0]) + games[i].Substring(1) + "Dealer";
                if (role == "BlackjackDealer") role = "BlackJackDealer";
                var dealer = new GameObject(role + "Spot").AddComponent<SurrealNPCRoleSelector>();
                dealer.transform.position = position + new Vector3(0f, 0f, 1f);
                dealer.Role = (SurrealNPCRoleSelector.NPCRoles)Enum.Parse(typeof(SurrealNPCRoleSelector.NPCRoles), role);
                dealer.NPCName = games[i] + "dealer1";
                dealer.gender = "female";
                dealer.Json = "{\"name\":\"" + dealer.NPCName + "\",\"gender\":\"female\",\"role\":\"" + role + "\",\"heritage\":\"base\"}";
            }
            new GameObject("DealerClips").AddComponent<DealerClips>();
        }

        // The club: its bartender, dancers and patrons (legacy animated characters under their own Avatars), the speakers
        // that play the club's songs and the disco light.
        [Scene("club_surreal_vr", 114)]
        static void Club()
        {
            Hub();
            Network();
            SignedIn();
            MainCamera(new Vector3(0f, 1.7f, -10f));
            Transform cast = new GameObject("Avatars").transform;
            Transform oscar = Character(cast, "Oscar", new Vector3(0f, 0f, -21f), "bar_idle1", "bar_idle2", "bar_idle3");
            Child(Child(oscar, "cc_beer_global", Vector3.zero), "beerBottle", new Vector3(0f, 1.1f, 0.3f)).gameObject.AddComponent<MeshRenderer>();
            string[] dancers = { "AvaR", "BellaT", "CoraM", "DinaV", "EllaW", "FionaZ" };
            for (int i = 0; i < dancers.Length; i++)
                Character(cast, dancers[i], new Vector3(i - 2.5f, 0f, -14f), "hello", "clapping", "Dance_Move_1", "Dance_Move_2", "Dance_idle");
            Character(cast, "HugoB", new Vector3(3f, 0f, -19f), "holding");
            Child(cast, "JaneDoe", new Vector3(-3f, 0f, -19f));
            new GameObject("ClubSceneScript").AddComponent<ClubSceneScript>();
            for (int i = 1; i <= 2; i++)
            {
                var speaker = new GameObject("Speaker" + i);
                speaker.transform.position = new Vector3(i == 1 ? -6f : 6f, 3f, -12f);
                speaker.AddComponent<AudioSource>();
                speaker.AddComponent<NothingButClubSongs>().SongList = new List<AudioClip> { AudioClip.Create("clubsong1", 44100 * 4, 2, 44100, false), AudioClip.Create("clubsong2", 44100 * 6, 2, 44100, false) };
            }
            var disco = new GameObject("DiscoLight");
            disco.AddComponent<Light>();
            var light = disco.AddComponent<DiscoLight>();
            light.fOnMinDuration = light.fOnMaxDuration = light.fOffMinDuration = light.fOffMaxDuration = 2f;
        }

        /// <summary>A character with its legacy animation clips (missing art: each clip lasts a second and a half).</summary>
        static Transform Character(Transform cast, string name, Vector3 position, params string[] clips)
        {
            Transform t = Child(cast, name, position);
            var animation = t.gameObject.AddComponent<Animation>();
            foreach (string clip in clips)
                animation.AddClip(new AnimationClip { name = clip, length = 1.5f }, clip);
            return t;
        }
    }

    /// <summary>The bartender's animator controller (missing art): the bar idles are tagged "bartender_idle"; a drink set on the
    /// "bartender" parameter plays its clip, whose event makes the drink (CreateBeerBottle; the glasses' curves and
    /// CreateNeededDrinks), and the bartender goes back to his first idle; an idle expression plays for its length and its
    /// parameter goes back to none (as the expressions' non-reentrant states have it).</summary>
    public class BartenderClips : MonoBehaviour
    {
        public float ClipLength = 1f, ExpressionLength = 3f;
        Bartender bartender;
        Animator animator;
        int playing, expression;
        float at, expressionEnds;

        void Update()
        {
            if (bartender == null)
            {
                bartender = FindObjectOfType<Bartender>();
                if (bartender == null) return;
                animator = bartender.GetComponent<Animator>();
                foreach (string idle in new[] { "bar_idle1", "bar_idle2", "bar_idle3" }) animator.DefineState(idle, 1f, "bartender_idle");
                animator.Play("bar_idle1", 0);
            }
            int expressing = animator.GetInteger("idleexpressions");
            if (expressing != expression)
            {
                expression = expressing;
                expressionEnds = Time.time + ExpressionLength;
            }
            if (expression != 0 && Time.time >= expressionEnds) animator.SetInteger("idleexpressions", 0);
            int drink = animator.GetInteger("bartender");
            if (drink != playing)
            {
                playing = drink;
                at = Time.time + ClipLength;
            }
            var poured = (Bartender.Bartending)playing;
            if (Time.time < at || (poured != Bartender.Bartending.bar_beer1 && poured != Bartender.Bartending.bar_whiskey1 && poured != Bartender.Bartending.bar_martini1))
                return;
            if (poured == Bartender.Bartending.bar_beer1)
                bartender.SendMessage("CreateBeerBottle", 1f);
            else
            {
                animator.SetFloat(poured == Bartender.Bartending.bar_whiskey1 ? "whiskeyglass" : "martiniglass", 1f);
                bartender.SendMessage("CreateNeededDrinks");
                animator.SetFloat("whiskeyglass", 0f);
                animator.SetFloat("martiniglass", 0f);
            }
            bartender.PerformBartenderAndPropsAnimation(Bartender.Bartending.bar_idle1);
        }
    }

    /// <summary>The dealers' animator controllers (missing art): each dealer's idle is tagged "[game]dealer_idle"; a new move set
    /// on the game's parameter plays for its length, then the dealer is back at his idle.</summary>
    public class DealerClips : MonoBehaviour
    {
        public float ClipLength = 2f;
        readonly Dictionary<MonoBehaviour, KeyValuePair<int, float>> playing = new Dictionary<MonoBehaviour, KeyValuePair<int, float>>();

        void Update()
        {
            foreach (MonoBehaviour dealer in FindObjectsOfType<MonoBehaviour>())
            {
                string type = dealer.GetType().Name.ToLower();
                if (!type.EndsWith("dealer") || dealer.GetComponent<SurrealNavAgent>() == null) continue;
                string game = type.Substring(0, type.IndexOf("dealer"));
                Animator animator = dealer.GetComponent<Animator>();
                if (!playing.ContainsKey(dealer))
                {
                    animator.DefineState(game + "_dealer_idle", 1f, game + "dealer_idle");
                    animator.Play(game + "_dealer_idle", 0);
                    playing[dealer] = new KeyValuePair<int, float>(100, 0f);
                }
                int move = animator.GetInteger(game);
                KeyValuePair<int, float> last = playing[dealer];
                if (move > 100 && move != last.Key)
                {
                    animator.Play(game + "_dealer_" + move, 0);
                    playing[dealer] = new KeyValuePair<int, float>(move, Time.time + ClipLength);
                }
                else if (last.Value > 0f && Time.time >= last.Value)
                {
                    animator.Play(game + "_dealer_idle", 0);
                    playing[dealer] = new KeyValuePair<int, float>(last.Key, 0f);
                }
            }
        }
    }
}
