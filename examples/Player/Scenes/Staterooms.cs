// Staterooms and the hotel: the promenade corridor, whose door signs show who lives in each cabin and let the player reserve
// a free cabin for a friend (and whose door leads out to the promenade deck), and the player's stateroom with its lights, lamps, curtains, doors, kits, TV and bed.
// Both are seen from a camera 4.5 m above the floor, looking straight down (a tap reaches what is within 5 m of the camera, so
// what the player clicks stands 1 m or more above the floor): a point (x, y, z) shows at the screen point (640 + k x, 400 - k z),
// k = 693 / (4.5 - y).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The cabins of a corridor (door signs UserDoorSign_001 to _008, 0.7 m apart along x from x = -2.45).</summary>
        public const int Cabins = 8;

        [Scene("promenadecorridoraft", 130)]
        static void PromenadeCorridorAft() { Corridor(); }

        [Scene("promenadecorridorfore", 131)]
        static void PromenadeCorridorFore() { Corridor(); }

        static void Corridor()
        {
            if (!Arrived()) return;
            DoorSigns();
            // The door out to the promenade deck.
            GameObject deck = Thing("Door_promenadedeck", new Vector3(0f, 1.1f, -1.5f));
            deck.layer = SurrealNavAgent.ciLayerDoor;
            deck.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
        }

        /// <summary>
        /// A deck's door signs, one for each cabin, with the owner's name plate and photo, the lock (at the sign) that reserves
        /// the cabin for the friend shown, the arrows (0.25 m to each side) that go through friends, and the cabin door (0.9 m
        /// behind), which lets its owner in and knocks at a friend's. (The elite deck has them too; on a deck other than the
        /// promenade's, reserving a cabin offers the friend an upgrade.)
        /// </summary>
        public static void DoorSigns()
        {
            var signs = new GameObject("UserDoorSigns").AddComponent<UserDoorSigns>();
            signs.LockedState = new Texture2D(8, 8) { name = "LockedState" };
            signs.UnlockedState = new Texture2D(8, 8) { name = "UnlockedState" };
            for (int i = 1; i <= Cabins; i++)
            {
                var sign = new GameObject("UserDoorSign_" + i.ToString("D3")) { tag = "stateroom_id" };
                sign.transform.parent = signs.transform;
                sign.transform.position = new Vector3(-2.45f + 0.7f * (i - 1), 0f, 0f);
                GameObject plate = Part(sign, "door_name_tag", new Vector3(0f, 2.2f, -0.5f));
                plate.AddComponent<TextMesh>();
                plate.AddComponent<FBImageSetter>();
                Part(sign, "photo", new Vector3(0f, 2.5f, -0.5f)).AddComponent<MeshRenderer>().sharedMaterials =
                    new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
                foreach (var part in new[] { new { Name = "lock", X = 0f }, new { Name = "3darrowLeft", X = -0.25f }, new { Name = "3darrowRight", X = 0.25f } })
                {
                    GameObject shown = Clickable(Part(Part(sign, part.Name, new Vector3(part.X, 1.5f, 0f)), "default", Vector3.zero), 0.15f);
                    shown.AddComponent<MeshRenderer>();
                    shown.AddComponent<RoomRoulette>();
                }
                Interacting<InviteSwitch>(Clickable(Part(sign, "Door_StateRoom", new Vector3(0f, 1.1f, 0.9f)), 0.5f));
            }
        }

        [Scene("stateroomsingleinteriorpromenade", 132)]
        static void StateroomSingleInteriorPromenade() { Stateroom(); }

        /// <summary>
        /// The player's cabin, each thing with what the scripts look up: the ambient light switch and the top-level "ambient
        /// lights" it finds, the lamps' master switch, two lamps (a lamp is moved by dragging it; its switch beside it, its
        /// light), the window curtain with its open and close clips, the bathroom and closet doors, the TV with its screen, a
        /// makeup set and a shaver set at the bathroom sink and at the vanity (three kits each, kit_N, with what is inside), the
        /// bed (the mattress and its four seats), the room offer, and the door out to the corridor, which puts the room back as
        /// it was saved, with its corner icon.
        /// </summary>
        static void Stateroom()
        {
            if (!Arrived()) return;
            new GameObject("ambient lights").AddComponent<Light>();
            Interacting<RoomAmbientLightSwitches>(Clickable(Thing("AmbientLightSwitch", new Vector3(-2.6f, 1.2f, 1.4f)), 0.3f));
            Interacting<RoomLightSwitches>(Clickable(Thing("RoomLightSwitch", new Vector3(-2.1f, 1.2f, 1.4f)), 0.3f));
            foreach (var at in new[] { new { Name = "lamp_desk", X = -2.3f, Z = 0.6f }, new { Name = "lamp_bedside", X = 1.9f, Z = -0.6f } })
            {
                GameObject lamp = Cabin(Thing(at.Name, new Vector3(at.X, 0.8f, at.Z)));
                lamp.AddComponent<BoxCollider>().size = Vector3.one * 0.6f;
                lamp.AddComponent<MoveableSceneObject>();
                GameObject lampSwitch = Clickable(Part(lamp, "lampswitch", new Vector3(0.5f, 0.5f, 0f)), 0.3f);
                Interacting<RoomLightSwitch>(lampSwitch).myLight = Part(lamp, "bulb", new Vector3(0f, 1f, 0f)).AddComponent<Light>();
            }
            GameObject curtain = Clickable(Part(Thing("window", new Vector3(1f, 1.5f, 1.2f)), "curtainsmall", Vector3.zero), 0.5f);
            Animation clips = curtain.AddComponent<Animation>();
            foreach (string clip in new[] { "curtainsmall_open", "curtainsmall_close" }) clips.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
            Interacting<CurtainOpener>(curtain);
            Interacting<InsideDoorOpen>(Clickable(Cabin(Thing("bathroomdoor", new Vector3(-2.6f, 1.1f, -0.3f))), 0.6f));
            Interacting<InsideDoorOpen>(Clickable(Cabin(Thing("closetdoor", new Vector3(2.6f, 1.1f, 0.3f))), 0.6f));
            GameObject tv = Clickable(Cabin(Thing("television", new Vector3(0f, 1.5f, 1.2f))), 0.5f);
            Part(tv, "TelevisionScreen", Vector3.zero).AddComponent<MeshRenderer>();
            Interacting<TVRemote>(tv);
            foreach (var place in new[] { new { Name = "bathroom", X = -1.6f, Z = -1.4f }, new { Name = "vanity", X = 1f, Z = 0.5f } })
            {
                GameObject counter = Thing(place.Name, new Vector3(place.X, 1f, place.Z));
                foreach (var set in new[] { new { Name = "makeup_set", X = -0.25f }, new { Name = "shaver_set", X = 0.25f } })
                {
                    GameObject kits = Clickable(Part(counter, set.Name, new Vector3(set.X, 0f, 0f)), 0.25f);
                    for (int k = 0; k < 3; k++) Part(Part(kits, "kit_" + k, Vector3.zero), "inside", Vector3.zero);
                    Interacting<PerishableObjectSet>(kits);
                }
            }
            GameObject bed = Thing("bed", new Vector3(0f, 0f, -0.6f));
            Interacting<BedManager>(Clickable(Part(bed, "mattress", new Vector3(0f, 0.8f, 0f)), 0.8f));
            foreach (var seat in new[] { new { Name = "seatleft_000", X = -0.6f, Z = 0.25f }, new { Name = "seatright_000", X = 0.6f, Z = 0.25f },
                new { Name = "seatleft_001", X = -0.6f, Z = -0.25f }, new { Name = "seatright_001", X = 0.6f, Z = -0.25f } })
            {
                GameObject place = Part(bed, seat.Name, new Vector3(seat.X, 0.5f, seat.Z));
                place.layer = SurrealNavAgent.ciLayerSeat;
                place.AddComponent<BoxCollider>().size = Vector3.one * 0.25f;
            }
            Clickable(Thing("upgradeoffer", new Vector3(2.3f, 1.5f, 1.3f)), 0.3f).AddComponent<ProcessStateroomOffers>();
            GameObject exit = Thing("Door_PromenadeCorridor_Home", new Vector3(0f, 1.1f, -1.5f));
            exit.layer = SurrealNavAgent.ciLayerDoor;
            exit.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
            exit.AddComponent<StateRoomExit>();
            // The corner icon (top left, 74 pixels) that takes the player out through that door.
            Art(512, 512, "bundle0/ui/store/LeftCornerAtlas");
            Bundle0();
            new GameObject("BackToTheShip").AddComponent<BackToTheShip>().trDoor = exit.transform;
        }

        /// <summary>The cabin's furnishings (lamps, inner doors, the TV) under one parent: the saved room names each by its name
        /// and its parent's path.</summary>
        static GameObject Cabin(GameObject thing)
        {
            thing.transform.parent = (GameObject.Find("cabin") ?? new GameObject("cabin")).transform;
            return thing;
        }

        /// <summary>
        /// A hotel scene is reached signed in and with a room on a deck (start-up signs the player in and stores the avatar; the
        /// game's server gives it a room): then it is a ship scene where the avatar walks and sits (NavShip), with a floor, seen
        /// from closer than the decks: its camera, the player's Director, is 4.5 m above the floor. A scene started by itself
        /// signs the code's test user in first (FBRouter's login bypass), with the friends the Player gives it, then loads
        /// itself again.
        /// </summary>
        static bool Arrived()
        {
            Hub();
            if (HotelServices.myRoom == null) return SignInFirst();
            Floor(NavShip(Application.loadedLevelName));
            Director(Object.FindObjectOfType<PhatRobit.SimpleRpgCamera>().transform);
            return true;
        }

        /// <summary>The floor and the camera of a hotel scene built without NavShip (the elite deck's door signs).</summary>
        public static void FloorAndCamera()
        {
            Floor(null);
            Director(MainCamera(Vector3.zero).gameObject.AddComponent<PhatRobit.SimpleRpgCamera>().transform);
        }

        static void Floor(Transform colliders)
        {
            GameObject floor = Thing("floor", new Vector3(0f, -0.05f, 0f));
            floor.transform.parent = colliders;
            floor.layer = SurrealNavAgent.ciLayerFloor;
            floor.AddComponent<BoxCollider>().size = new Vector3(12f, 0.1f, 8f);
        }

        /// <summary>The stalking camera the avatar's clicks are cast from, looking down from 4.5 m (a tap reaches what is within
        /// 5 m of it), as the player's Director (the loader adds one to an area that has none).</summary>
        static void Director(Transform camera)
        {
            camera.position = new Vector3(0f, 4.5f, 0f);
            camera.rotation = Quaternion.Euler(90f, 0f, 0f);
            camera.parent = new GameObject("Director").transform;
        }

        static bool SignInFirst()
        {
            // The demo avatar start-up's options would pick for the test user (AssetLoaderOptions.DemoCharResults).
            if (string.IsNullOrEmpty(Actor.PreselectedVRAvi)) Actor.PreselectedVRAvi = "vr_leap_male_04";
            if (string.IsNullOrEmpty(AssetLoaderOptions.TestUserGenderStatic))
                AssetLoaderOptions.TestUserGenderStatic = Actor.PreselectedVRAvi.Contains("_female") ? "female" : "male";
            FBRouter.bLoggedOnToFacebook = false;   // SignIn waits for this scene's own sign-in
            SignedIn();
            // The loader start-up leaves running, which takes the player from area to area, and the loading screens' images.
            if (Object.FindObjectOfType<AssetBundleLoader>() == null) new GameObject("BundleLoader").AddComponent<AssetBundleLoader>();
            if (AssetBundleLoader.t2dTransitionBackgrounds == null) AssetBundleLoader.t2dTransitionBackgrounds = new Dictionary<string, Texture2D>();
            Object.FindObjectOfType<FBRouter>().StartCoroutine(SignIn(Application.loadedLevelName));
            return false;
        }

        /// <summary>The Facebook friends the Player gives the test user (its setup): three friends and the partner FBRouter's
        /// login bypass names.</summary>
        public static void Friends()
        {
            for (int i = 1; i <= 3; i++) FB.StandIn.Friends.Add(new FB.StandIn.Friend { Id = "1000000000000" + (10 + i), Name = "Sample Friend " + i });
            FB.StandIn.Friends.Add(new FB.StandIn.Friend { Id = "100000000000001", Name = "TestPartner" });
        }

        static IEnumerator SignIn(string scene)
        {
            while (!FBRouter.bLoggedOnToFacebook) yield return null;
            yield return HotelServices.GetBundlesVersion();
            yield return HotelServices.SetAvatar("{\"name\":\"" + FBRouter.SuggestedAvatarName + "\",\"gender\":\"" + AssetLoaderOptions.TestUserGenderStatic
                + "\",\"role\":\"Player\",\"heritage\":\"base\"}");
            Application.LoadLevel(scene);
        }

        static GameObject Thing(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            return go;
        }

        static GameObject Part(GameObject parent, string name, Vector3 local)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            go.transform.localPosition = local;
            return go;
        }

        /// <summary>Something the avatar clicks (the Interactor layer): a box of this size.</summary>
        static GameObject Clickable(GameObject go, float size)
        {
            go.layer = SurrealNavAgent.ciLayerInteractor;
            go.AddComponent<BoxCollider>().size = Vector3.one * size;
            return go;
        }

        /// <summary>A script that takes the avatar's clicks through the Interactor beside it.</summary>
        static T Interacting<T>(GameObject go) where T : Component
        {
            go.AddComponent<Interactor>();
            return go.AddComponent<T>();
        }
    }
}
