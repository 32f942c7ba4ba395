// The ship's shops: a clothing store (racks of garments to dye, try on and buy) and the closet (what the player owns, to wear
// and redye). The signed-in player's avatar comes from the JSON start-up fetched; the store's inventory file and the art
// are missing (blank placeholders); prices come from the web-services stand-in.
using System.Linq;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        // The men's clothing store: a rack of tops (hung on its bar) and a table of bottoms, each item in colours and patterns.
        [Scene("storebristolfashion", 140)]
        static void StoreBristolFashion()
        {
            StoreShip("male");
            GameServer.Stock("storebristolfashion", ("clothing_male_top2", 25), ("clothing_male_top3", 25), ("clothing_male_bottom2", 25));   // each at its first colour's price
            Engine.Resources["bundle0/Storebristolfashion"] = new TextAsset("{\"inventory\":{\"category\":\"clothing\",\"gender\":\"male\",\"displays\":[" +
                "{\"name\":\"TopRack\",\"layer\":\"top\",\"gender\":\"male\",\"items\":[" + StoreItem("Polo", "top", 2, "#c02020", "#20a040", "stripes") + "," +
                StoreItem("Tee", "top", 3, "#ffffff", "flowers#2") + "]}," +
                "{\"name\":\"BottomTable\",\"layer\":\"bottom\",\"gender\":\"male\",\"items\":[" + StoreItem("Chinos", "bottom", 2, "#806040", "denim") + "]}]}}");
            var store = new GameObject("SurrealStore").AddComponent<SurrealStore>();
            store.strStoreName = "bristolfashion";
            Transform shop = new GameObject("Store").transform;
            StoreDisplay(shop, "TopRack", new Vector3(-2f, 1.4f, 3f), true);
            StoreDisplay(shop, "BottomTable", new Vector3(2f, 0.8f, 3f), false);
            // A mannequin in the store's clothes, posing every few seconds; the staff's inventory panel (a right click).
            var mannequin = new GameObject("Mannequin").AddComponent<Mannequin>();
            mannequin.transform.position = new Vector3(0f, 0f, 4f);
            mannequin.strJSON = AvatarJson("mannequin1", "male", "Mannequin");
            mannequin.AnimationIdle = "idle";
            mannequin.AnimationName = "wave";
            mannequin.fSecondsBetweenAnimation = 5f;
            new GameObject("SetInventory").AddComponent<SetInventory>();
        }

        // The player's closet: shelves of what they bought (tops, bottoms, shoes) to wear and redye; a corner button goes back
        // to where they came from (their cabin, when the closet is started by itself).
        [Scene("closet", 141)]
        static void Closet()
        {
            StoreShip("male");
            if (HotelServices.myRoom == null) HotelServices.myRoom = new HotelServices.Lodging { RoomType = "StateroomSingleInteriorPromenade", RoomNumber = "1", RoomDetail = new HotelServices.RoomDetails() };
            Engine.Resources["bundle0/Storecloset"] = new TextAsset("{" + string.Join(",", new[] { "male", "female" }.Select(g => "\"" + g +
                "inventory\":{\"category\":\"clothing\",\"gender\":\"" + g + "\",\"displays\":[" + ClosetShelf("TopShelf", "top", g) + "," +
                ClosetShelf("BottomShelf", "bottom", g) + "," + ClosetShelf("ShoeShelf", "shoes", g) + "]}")) + "}");
            var store = new GameObject("SurrealStore").AddComponent<SurrealStore>();
            store.strStoreName = "closet";
            Transform closet = new GameObject("Store").transform;
            StoreDisplay(closet, "TopShelf", new Vector3(-2f, 1.4f, 3f), true);
            StoreDisplay(closet, "BottomShelf", new Vector3(0f, 0.8f, 3f), false);
            StoreDisplay(closet, "ShoeShelf", new Vector3(2f, 0.4f, 3f), false);
        }

        // The men's hair salon: a chair to sit in, the hairdresser who comes over from her seat, and her rack of styles (the
        // salon's catalogue is stocked in the web-services stand-in).
        [Scene("storecutaways", 142)]
        static void StoreCutaways()
        {
            StoreShip("male");
            GameServer.Stock("storecutaways", ("hair.crop", 30), ("hair.spikes", 45));
            Engine.Resources["bundle0/storecutaways"] = new TextAsset("{\"styles\":[" + HairStyle("hair.crop", "Crop", 2, 30) + "," +
                HairStyle("hair.spikes", "Spikes", 3, 45) + "]}");
            Art(512, 512, "bundle0/ui/thumbnails/hair/StoreOverlayAtlas");
            // (The hairdresser's avatar name is a person's: a clicked avatar named "hair..." is taken for a hair mesh.)
            ServingPlace("Cutaways", SurrealNPCRoleSelector.NPCRoles.Hairdresser, "stylist_1").AddComponent<SurrealHairDialog>().strStoreName = "cutaways";
        }

        // The tattoo parlour: a couch to lie on, the tattoo artist who comes over, and her rack of styles (a style whose SKU ends
        // in 7 or 8 goes on the back, any other on the front).
        [Scene("storetohu", 143)]
        static void StoreTohu()
        {
            StoreShip("male");
            GameServer.Stock("storetohu", ("tattoo.dragon1", 50), ("tattoo.rose7", 60));
            Engine.Resources["bundle0/storetohu"] = new TextAsset("{\"styles\":[{\"sku\":\"tattoo.dragon1\",\"n\":\"Dragon\",\"t\":\"body_male_tattoo1\",\"p\":50}," +
                "{\"sku\":\"tattoo.rose7\",\"n\":\"Rose\",\"t\":\"body_male_tattoo7\",\"p\":60}]}");
            Art(512, 512, "bundle0/ui/thumbnails/tattoos/StoreOverlayAtlas");
            Art("bundle0/body/male/tattoo/textures/body_male_tattoo1", "bundle0/body/male/tattoo/textures/body_male_tattoo7");
            GameObject place = ServingPlace("Tohu", SurrealNPCRoleSelector.NPCRoles.TattooArtist, "tattooartist_1", "couches");
            place.AddComponent<SurrealTattooDialog>().strStoreName = "tohu";
        }

        static string HairStyle(string sku, string name, int style, int price)
        {
            return "{\"sku\":\"" + sku + "\",\"n\":\"" + name + "\",\"m\":\"male_hair/hair" + style + "\",\"t\":\"" + AvatarTexture("hair", "male", "hair", style) +
                "\",\"p\":" + price + "}";
        }

        /// <summary>
        /// A place with a serving person (GetServingPerson): a chair for the customer on the seat layer, the serving point by
        /// it (chair_1 and point_1, numbered alike; a tattoo couch in a group of couches), the seat the serving person waits on,
        /// and the serving person, an NPC whose avatar JSON is set on its role selector (the room's master client makes it).
        /// </summary>
        static GameObject ServingPlace(string name, SurrealNPCRoleSelector.NPCRoles role, string npc, string couches = null)
        {
            // In the scene's collider tree, where the avatar's clicks find seats.
            Transform colliders = AvatarChild(GameObject.Find("LocationManager").transform, Application.loadedLevelName + "_colliders");
            var place = AvatarChild(colliders, name).gameObject;
            var server = place.AddComponent<GetServingPerson>();
            server.Role = role;
            GameObject chair = AvatarChild(couches == null ? place.transform : AvatarChild(place.transform, couches), "chair_1").gameObject;
            chair.layer = SurrealNavAgent.ciLayerSeat;
            chair.transform.position = new Vector3(-2f, 0.25f, 2f);
            chair.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.5f, 0.6f);
            // A tattoo couch sits in a group of couches: clicked, the avatar goes beside it and it tells the serving persons.
            if (couches != null)
            {
                chair.layer = SurrealNavAgent.ciLayerInteractor;
                chair.AddComponent<Interactor>().TransformIdealInteractionLocation = AvatarChild(chair.transform, "couchside");
                chair.transform.Find("couchside").localPosition = new Vector3(0f, -0.25f, -0.8f);
                chair.AddComponent<TattooSeatHandler>();
            }
            Transform point = AvatarChild(place.transform, "point_1");
            point.position = new Vector3(-2f, 0f, 1.2f);
            server.trServingPersonSeats = AvatarChild(place.transform, "servingseats");
            Transform seat = AvatarChild(server.trServingPersonSeats, "seat_1");
            seat.position = new Vector3(3f, 0.25f, 3f);
            seat.gameObject.layer = SurrealNavAgent.ciLayerSeat;
            seat.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.5f, 0.6f);
            server.ServingPoints = new System.Collections.Generic.List<Transform> { point };
            server.ServingChairs = new System.Collections.Generic.List<Transform> { chair.transform };
            var selector = new GameObject(npc).AddComponent<SurrealNPCRoleSelector>();
            selector.transform.position = new Vector3(3f, 0f, 2.5f);
            selector.Role = role;
            selector.gender = "female";
            selector.NPCName = npc;
            selector.InitialStateName = selector.PrefabName = selector.OverrideDressCode = string.Empty;
            selector.Json = AvatarJson(npc, "female", role.ToString());
            return place;
        }

        static string ClosetShelf(string name, string layer, string gender)
        {
            return "{\"name\":\"" + name + "\",\"layer\":\"" + layer + "\",\"gender\":\"" + gender + "\",\"hanger\":\"hangers/hanger\",\"prefabprefix\":\"displays/\",\"stack\":2}";
        }

        /// <summary>A store item of the inventory file: a garment (mesh, cut-out texture, hanger) in colours at 25 Reals, or 40
        /// for a pattern.</summary>
        static string StoreItem(string name, string layer, int style, params string[] colors)
        {
            return "{\"name\":\"" + name + "\",\"layer\":\"" + layer + "\",\"gender\":\"male\",\"m\":\"male_" + layer + "s/" + layer + style + "\",\"t\":\"" +
                AvatarTexture("clothing", "male", layer, style) + "\",\"hanger\":\"hangers/hanger\",\"prefab_layer\":\"displays/" + layer + style + "\"," +
                "\"colors\":[" + string.Join(",", colors.Select(c => "{\"c\":\"" + c + "\",\"p\":" + (c.StartsWith("#") ? 25 : 40) + "}")) + "]}";
        }

        /// <summary>A display the racks are set up on (the store's collider): a rack whose garments hang on its bar, or a table
        /// they are folded on.</summary>
        static void StoreDisplay(Transform shop, string name, Vector3 position, bool rack)
        {
            // On the floor, facing the shop's door (the camera); the player clicks it and steps up in front of it.
            var display = new GameObject(name) { layer = SurrealNavAgent.ciLayerInteractor };
            display.transform.parent = shop;
            display.transform.position = new Vector3(position.x, 0f, position.z);
            display.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            BoxCollider box = display.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, position.y, 0f);
            box.size = rack ? new Vector3(1.6f, 0.2f, 0.4f) : new Vector3(1.6f, 0.1f, 0.8f);
            if (!rack)
            {
                display.AddComponent<MeshFilter>().mesh = StoreBox(new Vector3(1.6f, 0.1f, 0.8f));
                return;
            }
            var bar = new GameObject("Bar_1");
            bar.transform.parent = display.transform;
            bar.transform.localPosition = new Vector3(0f, position.y, 0f);
            bar.transform.localRotation = Quaternion.identity;
            bar.AddComponent<BoxCollider>().size = new Vector3(1.6f, 0.05f, 0.05f);
        }

        static Mesh StoreBox(Vector3 size)
        {
            var mesh = new Mesh();
            mesh.vertices = new[] { -size / 2, size / 2 };
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// What every shop holds: the signed-in player (start-up's state) and their avatar under Avatars, the hubs, the
        /// inventory service client, a camera and the shops' art: the dialog background and store atlases, the picker buttons,
        /// the try-on aura, and the hangers and folded garments the displays are stocked with.
        /// </summary>
        static void StoreShip(string gender)
        {
            if (string.IsNullOrEmpty(AssetLoaderOptions.TestUserGenderStatic)) AssetLoaderOptions.TestUserGenderStatic = gender;
            Hub();
            // The start-up's asset loader, which it keeps across level loads: the trips between areas go through it.
            if (Object.FindObjectOfType<AssetBundleLoader>() == null) new GameObject("BundleLoader").AddComponent<AssetBundleLoader>();
            // Signed in as the player whose avatar it is (FBRouter's own login bypass takes the name the loader options give).
            if (Object.FindObjectOfType<FBRouter>() == null) new GameObject("FBRouter").AddComponent<FBRouter>();
            new GameObject("AssetLoaderOptions").AddComponent<AssetLoaderOptions>().TestUser = FBRouter.SuggestedAvatarName;
            // The avatars walk, sit, turn and lie down in the shops: their characters are the rig with the locomotion controller
            // (missing art) the avatar loader gives them.
            foreach (string g in new[] { "male", "female" })
            {
                NavCharacter("bundle0/characters/" + g + "_highpoly_fbx");
                if (!Engine.Resources.ContainsKey("bundle0/controllers/Locomotion_" + g))
                    Engine.Resources["bundle0/controllers/Locomotion_" + g] = new RuntimeAnimatorController { name = "Locomotion_" + g };
            }
            AvatarArt();
            // The player's camera (the clicks in the shop go through its stalking camera), in the Director the asset loader looks
            // for in each area.
            Camera camera = MainCamera(new Vector3(0f, 1.6f, -3f));
            camera.transform.parent = new GameObject("Director").transform;
            camera.gameObject.AddComponent<PhatRobit.SimpleRpgCamera>();
            Network();
            new GameObject("Inventory").AddComponent<Inventory>();
            Art(64, 64, "bundle0/ui/DialogBackgroundDark");
            Art(512, 512, "bundle0/ui/store/StoreAtlas", "bundle0/ui/store/StoreOverlayAtlas");
            Art(512, 128, "bundle0/ui/store/LeftCornerAtlas");
            Art(64, 64, "bundle0/ui/buttons/arrow_left", "bundle0/ui/buttons/arrow_right", "bundle0/ui/thumbnails/thumb_selected", "bundle0/ui/thumbnails/none",
                "bundle0/ui/thumbnails/white", "bundle0/ui/thumbnails/colorpicker_gradient");
            if (Engine.Resources.ContainsKey("bundle0/stores/cuts/hangers")) return;
            Engine.Resources["bundle0/ui/selection/auraprefab"] = Engine.MakeAsset("auraprefab", go => go.AddComponent<MeshRenderer>());
            Engine.Resources["bundle0/stores/cuts/hangers"] = Engine.MakeAsset("hangers", go => StorePiece(go, "hanger", new Vector3(0.4f, 0.2f, 0.05f)));
            Engine.Resources["bundle0/stores/cuts/displays"] = Engine.MakeAsset("displays", go =>
            {
                foreach (string layer in new[] { "top", "bottom", "shoes" })
                    for (int i = 1; i <= 4; i++)
                        StorePiece(go, layer + i, new Vector3(0.4f, 0.1f, 0.3f));
            });
        }

        static void StorePiece(GameObject parent, string name, Vector3 size)
        {
            Transform piece = AvatarChild(parent.transform, name);
            piece.gameObject.AddComponent<MeshFilter>().mesh = StoreBox(size);
            piece.gameObject.AddComponent<MeshRenderer>();
        }
    }
}
