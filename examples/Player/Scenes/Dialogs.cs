// Test scenes of the dialogs: TestScene (a button opening the friends listbox) and DialogTest (the modal list dialog).
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        [Scene("TestScene", 110)]
        static void TestScene()
        {
            Hub();
            Art("bundle0/ui/DialogButton0");
            Art(512, 512, "bundle0/ui/ExampleFriendsAtlas.64");   // the 42 friends' pictures in 64-pixel cells
            new GameObject("TestScene").AddComponent<global::TestScene>();
        }

        [Scene("DialogTest", 111)]
        static void DialogTest()
        {
            // The dialog's art comes from bundle0, which start-up has loaded by the time the game reaches a scene.
            Bundle0();
            Art("bundle0/UI/modalDialog", "bundle0/ui/white");
            new GameObject("DialogTest").AddComponent<global::DialogTest>();
        }
    }
}
