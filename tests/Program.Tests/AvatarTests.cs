using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class AvatarTests
    {
        static Material Worn(Actor actor, string path) { return Surreal.FindChild(actor.go, path).GetComponent<Renderer>().sharedMaterial; }

        [Fact]
        public void AvatarIsBuiltAndDressedFromItsJson()
        {
            // The hub builds the player's avatar from the JSON start-up fetched (the scene's hand-made one).
            var game = new Game("avatars");
            Actor star = Surreal.Star;
            Assert.Equal(new[] { 2, 1, 3 }, star.alistGarments.Select(list => list.Count));   // skin, tattoo; hair; top, bottom, shoes
            Assert.True(Surreal.FindChild(star.go, "clothing/top1").activeSelf);
            Assert.Equal(Surreal.ColorFromString("#2040c0"), Worn(star, "clothing/top1").color);
            Assert.Equal(Surreal.ColorFromString("#203040"), Worn(star, "clothing/bottom1").color);
            Assert.Equal("denim", Worn(star, "clothing/bottom1").GetTexture("_Detail").name);
            Assert.Equal(40f, Surreal.FindChild(star.go, "head").GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(0));   // face wide
            Assert.Equal("eyes_shared_eyes2", Worn(star, "right_eye").mainTexture.name);

            // A red top tried on hides the blue one; taken off, the blue one is back; put on, it stays.
            var json = new Json(Scenes.AvatarGarment("clothing", "male", "top", 2, "#ff0000"));
            var red = new Garment(json, 0, Actor.FindLayer("top"), "male");
            star.TryItOn(red);
            Assert.False(Surreal.FindChild(star.go, "clothing/top1").activeSelf);
            Assert.Equal(Color.red, Worn(star, "clothing/top2").color);
            star.TakeItOff();
            Assert.True(Surreal.FindChild(star.go, "clothing/top1").activeSelf);
            Assert.False(Surreal.FindChild(star.go, "clothing/top2").activeSelf);
            star.TryItOn(new Garment(json, 0, Actor.FindLayer("top"), "male"), true);
            Assert.True(Surreal.FindChild(star.go, "clothing/top2").activeSelf);
            Assert.False(Surreal.FindChild(star.go, "clothing/top1").activeSelf);

            // The name label follows the avatar on the camera's view.
            Transform label = GameObject.Find("labeltester1").transform;
            Vector3 before = label.position;
            star.go.transform.position += Vector3.right;
            game.Do("wait 1");
            Assert.True(label.position.x > before.x);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AnAvatarWithTwoTattoosInOneLayerIsBuilt()
        {
            // A layer may hold a list of garments (Actor.AssembleAvatar reads one per entry), which AvatarDetail has no list for.
            var game = new Game("avatars");
            string json = Scenes.AvatarJson("tess", "female").Replace("\"tattoo\":{\"t\":\"0\"}", "\"tattoo\":[{\"t\":\"0\"},{\"t\":\"0\"}]");
            Actor tess = Surreal.OnNewActor(json);
            Assert.Equal("tess", tess.go.name);
            Assert.Equal(3, tess.alistGarments[0].Count);   // skin and the two tattoos
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void LayerDefinitionsWithAGroupOfNoLayersAreRead()
        {
            var game = new Game("avatars");
            string definitions = ((TextAsset)Resources.Load("json/AvatarLayerDefinitions")).text;
            Engine.Resources["json/AvatarLayerDefinitions"] = new TextAsset(definitions.Replace("{\"avatar\":[", "{\"avatar\":[{\"name\":\"props\",\"layers\":[]},"));
            Actor.aLayerGroups = null;
            Assert.Equal("hair", Actor.FindLayer("hair").Name);
            Assert.Equal(4, Actor.aLayerGroups.Length);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void DemoCharacterGetsRandomFaceAndOutfit()
        {
            var game = new Game("avatars");
            Transform demo = GameObject.Find("vr_demo_character").transform;
            SkinnedMeshRenderer face = demo.Find("face").GetComponent<SkinnedMeshRenderer>();
            game.Do("key Return");
            float highest = 0f;
            for (int frame = 0; frame < 700; frame++)   // past the mid-mouth shapes' turn, 6 to 12 s in
            {
                game.Do("wait 1");
                float[] weights = Enumerable.Range(0, face.sharedMesh.blendShapeCount).Select(face.GetBlendShapeWeight).ToArray();
                Assert.All(weights, w => Assert.InRange(w, 0f, 100f));
                highest = Mathf.Max(highest, weights.Max());
            }
            Assert.True(highest > 0f);
            // The shirt took one of the demo's colours.
            Assert.NotEqual(Color.white, demo.Find("shirt").GetComponent<Renderer>().sharedMaterial.color);
            // Every second a new outfit: one top, one pair of bottoms and one pair of shoes worn.
            foreach (Transform part in demo.Find("clothes"))
                Assert.Single(part.Cast<Transform>(), option => option.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void JsonReaderFollowsPathsArraysAndMissingKeys()
        {
            var json = new Json("{\"a\":{\"b\":[10,{\"c\":\"x\\\"y\"}],\"n\":null,\"f\":1.5},\"t\":true}");
            Assert.Equal("x\"y", json.Get("a.b.1.c", "none"));
            Assert.Equal("none", json.Get("a.missing", "none"));
            Assert.Null(json.Get("a.n", "none"));                       // a null reads as null (a garment's "mats": null is none)
            int number = 0, node = 0, next = 0;
            float f = 0f;
            Assert.True(json.Get("a.b.0", ref number) && number == 10);
            Assert.True(json.Get(0, "a.f", ref f) && f == 1.5f);
            Assert.False(json.Get("a.missing", ref number));
            // Objects and arrays have their own types: an array is 4, as the avatars' garment lists and the stores' items take it.
            Assert.True(json.Get("a.b.node()", ref node));
            Assert.Equal(4, json.GetType(node));
            Assert.Equal((int)Json.NodeType.eTable, json.GetType(json.GetNextSibling(json.GetFirstChild(node))));
            Assert.Equal("b", json.GetName(node));
            Assert.Equal(2, json.GetChildCount(node));
            Assert.False(json.Get(json.GetNextSibling(json.GetFirstChild(node)), "next()", ref next));
            Assert.False(new Json("{\"a\":").NodeIsValid(0));
        }

        [Fact]
        public void ColourAndAtlasHelpers()
        {
            Assert.Equal(new Color(1f, 0f, 0f, 1f), Surreal.ColorFromString("#ff0000"));
            Assert.Equal(new Color(0f, 0f, 0f, 32f / 255f), Surreal.ColorFromString("#20000000"));   // alpha first
            Assert.True(Surreal.IsAColor("#20000000"));
            Assert.False(Surreal.IsAColor("#2000000") || Surreal.IsAColor("#gg0000") || Surreal.IsAColor("denim"));
            string red = "Red", denim = "denim";
            Surreal.GetColorFromName(ref red);
            Surreal.GetColorFromName(ref denim);
            Assert.Equal("#FF0000", red);
            Assert.Equal("denim", denim);

            var atlas = new Texture2D(256, 128);
            Rect uv = new Rect();
            Surreal.ComputeAtlasRect(ref uv, 64, 0, 64, 32, atlas);        // a pixel rect from the top left
            Assert.Equal(new Rect(0.25f, 0.75f, 0.25f, 0.25f), uv);
            Surreal.ComputeAtlasRect(ref uv, 2, 32f, 64f, atlas);          // the third cell of a strip
            Assert.Equal(new Rect(0.5f, 0.75f, 0.25f, 0.25f), uv);
            Surreal.ComputeAtlasRect(ref uv, 0, 0, 8, 8, null);             // no atlas: left as it was
            Assert.Equal(new Rect(0.5f, 0.75f, 0.25f, 0.25f), uv);
            Assert.Equal(3, Surreal.FindSquare(5));
            Assert.Equal(9, Surreal.BinaryLog(512));

            int width = 0;
            Texture2D book = Surreal.BuildAtlas(new Textile[5], 5, ref width);   // five blank 64-pixel cells, three a row
            Assert.Equal(256, width);
            Assert.Equal(256, book.height);

            // Three threads, red then two blue, woven into a 512-pixel striped swatch: the pixel where red meets blue takes
            // some of each.
            Texture2D swatch = new Textile("3.0.0.1.1.1.2+#ff0000+#0000ff+%hstripe").GetSwatch();
            Assert.Contains(swatch.GetPixels(), p => p.r > 0f && p.b > 0f);
        }
    }
}
