// The bar (whitecaps, a lounge of the ship; no code names the bar's own scene), the casino with its dealers and the club
// with its music, as the bar, dealer and club scripts look them up.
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
            MainCamera(new Vector3(0f, 1.7f, -5f));
            FaceCam();
            new GameObject("Scores").AddComponent<Scores>().game = Scores.Game.bar;
            // The corner menu's atlases in bundle0 (missing art), cut in 64-pixel cells.
            Bundle0();
            Art(1024, 1024, "bundle0/UI/Menu/AnimationsAtlas");
            Art(64, 64, "bundle0/UI/Menu/nogameicon");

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

            var bartender = new GameObject("BartenderSpot").AddComponent<SurrealNPCRoleSelector>();
            bartender.transform.position = new Vector3(-1f, 0f, 0.9f);
            bartender.Role = SurrealNPCRoleSelector.NPCRoles.Bartender;
            bartender.NPCName = "barry1";
            bartender.gender = "male";
            bartender.Json = BartenderJson;
            new GameObject("BartenderClips").AddComponent<BartenderClips>();
        }

        /// <summary>The camera that takes an avatar's headshot for the corner menu.</summary>
        static void FaceCam()
        {
            if (GameObject.Find("FaceCam") != null) return;
            var go = new GameObject("FaceCam");
            go.AddComponent<Camera>();
            go.AddComponent<FaceCamMgr>();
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
}
