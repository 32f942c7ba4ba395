// Stand-in for the "Movie Player" asset (MoviePlayerBase and the MoviePlayer component): no video is decoded. While enabled and
// `play` is set, the movie runs for a short stand-in time of game time (StandInDuration); then it stops (`play` is cleared) and
// raises OnStop.
using UnityEngine;

public class MoviePlayerBase : MonoBehaviour
{
    public delegate void MovieEvent(MoviePlayerBase caller);

    /// <summary>The movie's source asset (only its name is read).</summary>
    public Object source;
    public bool play = true;
    /// <summary>Seconds of game time a movie plays here.</summary>
    public float StandInDuration = 2f;

    public event MovieEvent OnStop;

    float playedTime;

    void Update()
    {
        if (!play) return;
        playedTime += Time.deltaTime;
        if (playedTime < StandInDuration) return;
        play = false;
        playedTime = 0f;
        OnStop?.Invoke(this);
    }
}

public class MoviePlayer : MoviePlayerBase { }
