// Stand-in for Mobile Movie Texture (MMT.MobileMovieTexture, a video decoder component): no video is decoded. Play plays the
// movie for a short stand-in time of game time (StandInDuration), then it stops and raises onFinished.
using UnityEngine;

namespace MMT
{
    public class MobileMovieTexture : MonoBehaviour
    {
        public delegate void OnFinished(MobileMovieTexture sender);

        /// <summary>Seconds of game time a movie plays here.</summary>
        public float StandInDuration = 2f;

        public string Path { get; set; }
        public bool isPlaying { get; private set; }
        public event OnFinished onFinished;

        float playedTime;

        public void Play()
        {
            isPlaying = true;
            playedTime = 0f;
        }

        void Update()
        {
            if (!isPlaying) return;
            playedTime += Time.deltaTime;
            if (playedTime < StandInDuration) return;
            isPlaying = false;
            onFinished?.Invoke(this);
        }
    }
}
