// The ship's shared public scene, where start-up arrives and players meet (networking hub, avatars, chat).
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        [Scene("greathall", 100)]
        static void GreatHall()
        {
            Hub();
            Network();
        }
    }
}
