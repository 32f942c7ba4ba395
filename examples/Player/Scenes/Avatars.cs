// Avatars: the art an avatar is built and dressed from (missing art: blank placeholders registered by path), the player's own
// avatar as start-up leaves it, and the "avatars" scene: the player's avatar dressed from its JSON, and a demo character whose
// face morphs and whose shirt is recoloured after Enter, and whose clothes change by themselves.
using System.Linq;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The code's test user, a returning player whose account the Player's setup gives the game's server, and whom
        /// start-up signs in (avatar names end in a digit).</summary>
        public const string AvatarPlayerName = "tester1";

        /// <summary>The avatar's layer groups and layers (Resources json/AvatarLayerDefinitions, read by ActorLayerGroup and
        /// ActorLayer): the body's materials (skin, tattoo), the hair mesh and the clothing meshes.</summary>
        const string AvatarLayers = "{\"avatar\":[" +
            "{\"name\":\"body\",\"defaultShader\":\"Diffuse\",\"defaultType\":\"skin\",\"layers\":[{\"name\":\"skin\"}," +
            "{\"name\":\"tattoo\",\"type\":\"decoration\",\"shader\":\"Transparent/Diffuse\"}]}," +
            "{\"name\":\"hair\",\"options\":\"mesh\",\"defaultShader\":\"Diffuse\",\"defaultType\":\"hair\",\"layers\":[{\"name\":\"hair\"}]}," +
            "{\"name\":\"clothing\",\"options\":\"mesh\",\"defaultShader\":\"Diffuse Detail\",\"defaultType\":\"clothing\"," +
            "\"layers\":[{\"name\":\"top\"},{\"name\":\"bottom\"},{\"name\":\"shoes\"}]}]}";

        static readonly string[] HeadShapes = { "wide", "long", "mouthsmall", "mouthbig", "nosesmall", "nosebig", "african", "asian", "european", "latin" };
        static readonly string[] BodyShapes = { "small", "big", "muscle", "sexy" };
        public static readonly string[] AvatarPatterns = { "denim", "stripes", "flowers" };

        /// <summary>An avatar's JSON: a top in a colour, bottoms in a pattern, shoes, short hair, a face morph, eyes, skin and no tattoo.</summary>
        public static string AvatarJson(string name, string gender, string role = "Player")
        {
            return "{\"name\":\"" + name + "\",\"gender\":\"" + gender + "\",\"role\":\"" + role + "\",\"heritage\":\"european\",\"complexion\":3," +
                "\"facemorph\":40,\"eyes\":\"2\",\"body\":{\"skin\":\"#c89070\",\"tattoo\":{\"t\":\"0\"}}," +
                "\"hair\":{\"hair\":" + AvatarGarment("hair", gender, "hair", 1, "#3a2410") + "}," +
                "\"clothing\":{\"top\":" + AvatarGarment("clothing", gender, "top", 1, "#2040c0") + ",\"bottom\":" +
                AvatarGarment("clothing", gender, "bottom", 1, "denim+#203040") + ",\"shoes\":" + AvatarGarment("clothing", gender, "shoes", 1, "#000000") + "}}";
        }

        /// <summary>A garment of the avatar's JSON: its mesh ("male_tops/top1"), texture and colour (or pattern).</summary>
        public static string AvatarGarment(string group, string gender, string layer, int style, string color)
        {
            return "{\"m\":\"" + gender + "_" + (layer == "shoes" || layer == "hair" ? layer : layer + "s") + "/" + layer + style + "\",\"t\":\"" +
                AvatarTexture(group, gender, layer, style) + "\",\"c\":\"" + color + "\"}";
        }

        /// <summary>What an avatar is built from: the layer definitions, a character model of each gender (AvatarPrefab), the
        /// garment cuts (hair, tops, bottoms, shoes), patterns and the clear texture.</summary>
        public static void AvatarArt()
        {
            if (Engine.Resources.ContainsKey("json/AvatarLayerDefinitions")) return;
            Engine.Resources["json/AvatarLayerDefinitions"] = new TextAsset(AvatarLayers);
            foreach (string gender in new[] { "male", "female" })
            {
                AvatarPrefab("bundle0/characters/" + gender + "_highpoly_fbx");
                AvatarCuts("hair", gender, "hair", gender + "_hair", 4);
                AvatarCuts("clothing", gender, "top", gender + "_tops", 4);
                AvatarCuts("clothing", gender, "bottom", gender + "_bottoms", 4);
                AvatarCuts("clothing", gender, "shoes", gender + "_shoes", 4);
            }
            Art(AvatarPatterns.Select(p => "bundle0/patterns/" + p).ToArray());
            Art("bundle0/body/shared/textures/clear2");
            // Eyes and teeth come from bundle0, which start-up has loaded by the time the game reaches a scene.
            Art(Enumerable.Range(1, 4).Select(i => "bundle0/eyes/shared/eyes/textures/eyes_shared_eyes" + i).ToArray());
            Bundle0();
        }

        /// <summary>The parts of an avatar model: head and body meshes with their blend shapes, and the eyes.</summary>
        static void AvatarParts(GameObject go)
        {
            AvatarPart(go, "head", HeadShapes.Select(s => "Base Mesh.Head_" + s + "_Mesh").ToArray());
            AvatarPart(go, "body", BodyShapes.Select(s => "Base Mesh.Body_" + s + "_Mesh").ToArray());
            foreach (string eye in new[] { "left_eye", "right_eye" })
                AvatarChild(go.transform, eye).gameObject.AddComponent<MeshRenderer>();
        }

        /// <summary>A cut file: one mesh for each style, named after the layer and its number (top1, top2...).</summary>
        static void AvatarCuts(string group, string gender, string layer, string file, int count)
        {
            string path = "bundle0/" + group + "/" + gender + "/" + layer + "/cuts/" + file;
            Engine.Resources[path] = Engine.MakeAsset(file, go =>
            {
                for (int i = 1; i <= count; i++)
                    AvatarPart(go, layer + i, BodyShapes.Select(s => "Base Mesh." + layer + "_" + s + "_Mesh").ToArray());
            });
            for (int i = 1; i <= count; i++)
            {
                Art("bundle0/" + group + "/" + gender + "/" + layer + "/textures/" + AvatarTexture(group, gender, layer, i));
                Art(128, 128, "bundle0/" + group + "/" + gender + "/" + layer + "/thumbs/" + AvatarTexture(group, gender, layer, i));   // the stores' 128-pixel cells
            }
        }

        /// <summary>A garment's texture (its cut-out) as an avatar's JSON names it: "clothing_male_top1".</summary>
        public static string AvatarTexture(string group, string gender, string layer, int style)
        {
            return group + "_" + gender + "_" + layer + style;
        }

        static void AvatarPart(GameObject parent, string name, string[] shapes)
        {
            var mesh = new Mesh { name = name };
            foreach (string shape in shapes) mesh.AddBlendShapeFrame(shape, 100f, null, null, null);
            AvatarChild(parent.transform, name).gameObject.AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
        }

        static Transform AvatarChild(Transform parent, string name)
        {
            var t = new GameObject(name).transform;
            t.parent = parent;
            return t;
        }

        // The avatar jobs: the player's avatar built and dressed from its JSON (start-up's, or a hand-made one), its name label
        // on the camera's view; a demo character whose face morphs after Enter and whose clothes change every second.
        [Scene("avatars", 130)]
        static void Avatars()
        {
            Hub();
            MainCamera(new Vector3(0f, 1.5f, -4f));
            Network();
            var rig = new GameObject("OVRCameraRig").AddComponent<OVRCameraRig>();
            var demo = new GameObject("vr_demo_character");
            demo.transform.position = new Vector3(2f, 0f, 0f);
            demo.AddComponent<Animator>();
            AvatarChild(demo.transform, "Neck").localPosition = new Vector3(0f, 1.5f, 0f);
            var face = new Mesh { name = "face" };
            foreach (string shape in new[] { "browsDown_L", "browsUp_L", "frown", "smile", "squint", "midmouthLeft", "midmouthRight", "european",
                "asian", "african", "latin" })
                face.AddBlendShapeFrame(shape, 100f, null, null, null);
            SkinnedMeshRenderer smr = AvatarChild(demo.transform, "face").gameObject.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = face;
            var morphs = demo.AddComponent<RandomizeFacialMorphs>();
            morphs.smrBlendParent = smr;
            morphs.ovrCameraRig = rig;
            // Its shirt, recoloured every 5 seconds after Enter.
            SkinnedMeshRenderer shirt = AvatarChild(demo.transform, "shirt").gameObject.AddComponent<SkinnedMeshRenderer>();
            shirt.sharedMaterial = new Material(Shader.Find("Diffuse")) { name = "clothing_female_top11_shirt1_base_ao 4" };
            shirt.gameObject.AddComponent<DemoShirtChanger>();
            var clothes = new GameObject("clothes");
            clothes.transform.parent = demo.transform;
            foreach (string[] part in new[] { new[] { "tops", "top" }, new[] { "bottoms", "bottom" }, new[] { "shoes", "shoes" } })
            {
                Transform group = AvatarChild(clothes.transform, part[0]);
                for (int i = 1; i <= 4; i++)
                    AvatarChild(group, part[1] + i).gameObject.AddComponent<MeshRenderer>();
            }
            var randomizer = clothes.AddComponent<NewAviClothesRandomizer>();
            randomizer.ChangeHowOften = 1f;
            randomizer.demomaterials = new[] { "top", "bottom" }.SelectMany(p => Enumerable.Range(1, 4).SelectMany(i => new[] { p + i + "_1", p + i + "_2" }))
                .Select(n => new Material(Shader.Find("Diffuse")) { name = n }).ToArray();
        }
    }
}
