// The VR scenes: the avatar selection by gaze (the start-up's logo animation activates it), and a VR area with the headset rig,
// the Leap hands and a VR (Fuse) avatar, where the hand-gesture menu leads.
using System.Collections.Generic;
using PelriRa.Bones;
using PelriRa.Head;
using RootMotion.Demos;
using RootMotion.FinalIK;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        // The avatars to choose from stand in a row in front of the headset's rig; a reticle is put where the player looks, and
        // an avatar looked at long enough is chosen and the logo loader starts the game with it.
        [Scene("vr_character_selection_test2", 150)]
        static void VRCharacterSelection()
        {
            var holder = new GameObject("VRHolder");
            Transform rig = VRChild(holder.transform, "OVRCameraRig", Vector3.up * 1.6f);
            rig.gameObject.AddComponent<OVRManager>();
            rig.gameObject.AddComponent<OVRCameraRig>();
            // The view is recentred as the scene starts, wherever the head was turned: the middle avatar is ahead.
            rig.gameObject.AddComponent<ManageOVRCameraPose>();
            Transform space = VRChild(rig, "TrackingSpace", Vector3.zero);
            foreach (string eye in new[] { "LeftEyeAnchor", "RightEyeAnchor" })
            {
                Transform anchor = VRChild(space, eye, Vector3.zero);
                anchor.gameObject.AddComponent<Camera>();
                anchor.gameObject.AddComponent<OVRScreenFade>();
            }
            Transform cardboard = VRChild(holder.transform, "CardboardMain", Vector3.up * 1.6f);
            cardboard.gameObject.AddComponent<Cardboard>();
            // The Cardboard rig's head and eyes, which fade as the headset's do (the reticle gazes from the fading eyes).
            Transform head = VRChild(cardboard, "Head", Vector3.zero);
            head.gameObject.AddComponent<CardboardHead>();
            foreach (string eye in new[] { "Main Camera Left", "Main Camera Right" })
            {
                Transform camera = VRChild(head, eye, Vector3.zero);
                camera.gameObject.AddComponent<Camera>();
                camera.gameObject.AddComponent<OVRScreenFade>();
            }
            new GameObject("AviChoice").AddComponent<AddReticleForAviChoice>().NewAvatars = true;
            // The reticle's art (missing): its material and the twelve frames it fills through.
            Engine.Resources["bundle0/ui/oculus/surreal reticle material"] =
                new Material(Shader.Find("Standard")) { name = "surreal reticle material" };
            for (int i = 0; i < 12; i++) Art("bundle0/ui/oculus/reticle_" + i.ToString("d2"));
            // The avatars (models at a tenth of their size, on the avatars' layer), 3 m apart, 6 m ahead.
            string[] avatars = { "vr_leap_male_02", "vr_leap_female_01", "vr_leap_male_05" };
            for (int i = 0; i < avatars.Length; i++)
            {
                var avatar = new GameObject(avatars[i]) { tag = "Player", layer = 12 };
                avatar.transform.position = new Vector3(3f * (i - 1), 0f, 6f);
                avatar.transform.localScale = Vector3.one * 10f;
                var body = avatar.AddComponent<BoxCollider>();
                body.center = new Vector3(0f, 0.09f, 0f);
                body.size = new Vector3(0.05f, 0.18f, 0.05f);
                avatar.AddComponent<Animator>();
            }
        }

        // A VR area: the headset's rig (it keeps itself across level loads) with the Leap hand controller on the head, the
        // player's VR (Fuse) avatar, and the hub's hand-gesture menu with the phone that rings in it.
        [Scene("elitepool_snow_vr", 151)]
        static void EliteSnow()
        {
            Hub();
            // The start-up's asset loader, which it keeps across level loads: the trips between areas go through it.
            StartUpLoader();
            VRPlayer();
            VRFollowerPrefab();
            Network();
            VRMenuTable();
            // The same pool deck in snow: its pool and ball game are the other VR pool deck's.
            DeckPoolGame(null);
        }

        // The menu's "dinos" destination from the VR areas.
        [Scene("ticketlostisland", 152)]
        static void TicketLostIsland()
        {
            Hub();
            Network();
        }

        /// <summary>The headset's rig, and the player's VR avatar: started by itself, as the VR build starts, its loader options make
        /// the player's avatar a Fuse model, the code's own for the player's gender (none was chosen).</summary>
        static void VRPlayer()
        {
            if (GameObject.Find("/SurrealVRSetup") == null) VRRig();
            if (GameObject.Find("/Avatars") == null)
            {
                AssetLoaderOptions.FuseAvatarSelected = true;
                if (string.IsNullOrEmpty(AssetLoaderOptions.TestUserGenderStatic)) AssetLoaderOptions.TestUserGenderStatic = "male";
            }
            VRAvatarPrefab("male", "vr_leap_male_05");
            VRAvatarPrefab("female", "vr_leap_female_04");
        }

        /// <summary>The headset's rig the location manager binds: its manager, the follower of the head and the camera info that
        /// tells the room, the tracking space with the centre eye (the main camera), and the Leap controller mounted on the
        /// head.</summary>
        static void VRRig()
        {
            var rig = new GameObject("SurrealVRSetup");
            rig.AddComponent<OVRManager>();
            rig.AddComponent<OVRCameraRig>();
            rig.AddComponent<OculusFollowProvider>();
            rig.AddComponent<SurrealCameraInfoManager>();
            Transform eye = VRChild(VRChild(rig.transform, "TrackingSpace", Vector3.zero), "CenterEyeAnchor", Vector3.zero);
            eye.gameObject.tag = "MainCamera";
            eye.gameObject.AddComponent<Camera>();
            VRChild(eye, "CenterEyeHeadBone", Vector3.zero);
            VRChild(eye, "HeadMountedHandController", new Vector3(0f, -0.1f, 0.1f)).gameObject.AddComponent<HandController>();
        }

        /// <summary>
        /// What the hub's menu needs here for its table: the phone's screen with its wallpapers, the shop's items (their names
        /// choose the wallpaper set), the phone that rings in front of the player and is answered by a touch, and the hand
        /// emulator the menu was tried with.
        /// </summary>
        static void VRMenuTable()
        {
            GameObject ui = GameObject.Find("SceneVRUI");
            var menu = ui.GetComponent<PelriRa.Menu>();
            var shop = ui.GetComponentInChildren<PelriRa.Table.ShopScroller>();
            shop.VirtualPhone = VRChild(ui.transform, "virtualphone", Vector3.zero);
            shop.VirtualPhone.gameObject.AddComponent<MeshRenderer>();
            foreach (string item in new[] { "facebook", "contacts", "twitter" })
                VRChild(shop.transform, item, Vector3.zero).gameObject.AddComponent<PelriRa.Table.ShopItem>().menu = menu;
            shop.PhoneTextures = VRArt("phone", 3);
            shop.PhoneFacebookTextures = VRArt("phone_facebook", 2);
            shop.PhoneContactTextures = VRArt("phone_contacts", 2);
            shop.PhoneTwitterTextures = VRArt("phone_twitter", 2);
            Transform ringer = VRChild(ui.transform, "phoneringer", Vector3.zero);
            ringer.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            ringer.gameObject.AddComponent<AnswerThePhone>();
            ringer.gameObject.AddComponent<DemoPhonePickup>();
            ringer.gameObject.SetActive(false);
            menu.trPhoneRinger = ringer;
            ui.AddComponent<HandEmulatorForTesting>().menu = menu;
        }

        static Texture2D[] VRArt(string name, int count)
        {
            var art = new Texture2D[count];
            for (int i = 0; i < count; i++) art[i] = new Texture2D(8, 8) { name = name + i };
            return art;
        }

        /// <summary>The follower of another player's head (their headset's pose as the room hears it).</summary>
        static void VRFollowerPrefab()
        {
            if (Engine.Resources.ContainsKey("SurrealRemoteOculusFollower")) return;
            Engine.Resources["SurrealRemoteOculusFollower"] = Engine.MakeAsset("SurrealRemoteOculusFollower", go =>
            {
                go.AddComponent<OculusFollowProvider>();
                Transform eye = VRChild(VRChild(go.transform, "TrackingSpace", Vector3.zero), "CenterEyeAnchor", Vector3.zero);
                VRChild(eye, "CenterEyeHeadBone", Vector3.zero);
                VRChild(eye, "HandController", Vector3.zero).gameObject.AddComponent<HandController>();
            });
        }

        /// <summary>
        /// A VR (Fuse) avatar model (missing art), over the parts every avatar has: the spine to the head that HeadFollow bends,
        /// the head effector with the eye the rig sits at, the biped IK with its hands and fingers, and the shoulder, arm,
        /// elbow and wrist of each side that HandAnimator moves from Leap hands.
        /// </summary>
        static void VRAvatarPrefab(string gender, string name)
        {
            string path = "democharacters/prefabs/" + gender + "/" + name;
            if (Engine.Resources.ContainsKey(path)) return;
            AvatarPrefab(path);
            var avatar = (GameObject)Engine.Resources[path];
            // The parts are made as an asset's (out of the scene), like the model they go on.
            Engine.MakeAsset("parts", parts =>
            {
                Transform root = avatar.transform;
                // Standing still: the avatar's locomotion is complete (the menu and the head following wait for it).
                Animator animator = avatar.GetComponent<Animator>();
                animator.DefineState("Idle", 1f, "LocomotionComplete");
                animator.Play("Idle", 0);
                var follow = avatar.AddComponent<HeadFollow>();
                follow.Hips = VRChild(root, "Hips", Vector3.up);
                follow.Spine = VRChild(follow.Hips, "Spine", Vector3.up * 0.1f);
                follow.Spine1 = VRChild(follow.Spine, "Spine1", Vector3.up * 0.15f);
                follow.Spine2 = VRChild(follow.Spine1, "Spine2", Vector3.up * 0.15f);
                follow.Neck = VRChild(follow.Spine2, "Neck", Vector3.up * 0.1f);
                follow.Head = root.Find("Head");
                follow.Head.localPosition = Vector3.up * 1.6f;
                Transform effector = VRChild(root, name + "_head", Vector3.up * 1.6f);
                follow.headEffector = effector.gameObject.AddComponent<FBBIKHeadEffector>();
                VRChild(effector, "RealEye", new Vector3(0f, 0.08f, 0.1f));
                follow.fbb = avatar.AddComponent<FullBodyBipedIK>();
                follow.fbleap = avatar.AddComponent<FBBIKLeapMotion>();
                follow.fbleap.ik = follow.fbb;
                follow.fbb.references.leftHand = root.Find("LeftHand");
                follow.fbb.references.rightHand = root.Find("RightHand");
                follow.fbleap.leftFingers = VRFingers(follow.fbb.references.leftHand);
                follow.fbleap.rightFingers = VRFingers(follow.fbb.references.rightHand);
                // Each arm: shoulder, arm and elbow, then the hand (with its fingers) as the wrist.
                foreach (var side in new[] { HandAnimatorBone.BoneSide.Left, HandAnimatorBone.BoneSide.Right })
                {
                    float x = side == HandAnimatorBone.BoneSide.Left ? -1f : 1f;
                    Transform shoulder = VRChild(root, side + "Shoulder", new Vector3(0.05f * x, 1.45f, 0f));
                    Transform arm = VRChild(shoulder, side + "Arm", new Vector3(0.15f * x, 0f, 0f));
                    Transform elbow = VRChild(arm, side + "Elbow", new Vector3(0f, -0.3f, 0f));
                    Transform wrist = root.Find(side + "Hand");
                    wrist.parent = elbow;
                    wrist.localPosition = new Vector3(0f, -0.25f, 0f);
                    wrist.gameObject.AddComponent<RiggedHand>();
                    var bones = new[] { shoulder, arm, elbow, wrist };
                    for (int i = 0; i < bones.Length; i++)
                    {
                        var marker = bones[i].gameObject.AddComponent<HandAnimatorBone>();
                        marker.Type = (HandAnimatorBone.BoneType)i;
                        marker.Side = side;
                    }
                }
                avatar.AddComponent<HandAnimator>();
                // The model's body mesh with its blink shapes: the avatar blinks every 3 to 5 s.
                AvatarPart(avatar, "Body", new[] { "Blink_Left", "Blink_Right" });
                avatar.AddComponent<BlinkOurEyes>();
            });
        }

        /// <summary>Five fingers of four bones each, thumb to pinky, on a hand.</summary>
        static List<FBBIKLeapMotion.Finger> VRFingers(Transform hand)
        {
            var fingers = new List<FBBIKLeapMotion.Finger>();
            for (int f = 0; f < 5; f++)
            {
                var finger = new FBBIKLeapMotion.Finger();
                Transform bone = hand;
                for (int b = 0; b < 4; b++) finger.bones.Add(bone = VRChild(bone, "finger" + f + b, Vector3.forward * 0.03f));
                fingers.Add(finger);
            }
            return fingers;
        }

        static Transform VRChild(Transform parent, string name, Vector3 localPosition)
        {
            var t = new GameObject(name).transform;
            t.parent = parent;
            t.localPosition = localPosition;
            return t;
        }
    }
}
