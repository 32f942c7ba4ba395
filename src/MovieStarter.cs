/*
 * Awake subscribes to the movie texture's finish event so that completion is logged. Start then
 * begins playback if the movie is not already playing.
 */
using UnityEngine;

public class MovieStarter : MonoBehaviour
{
    private MMT.MobileMovieTexture m_movieTexture;

    void Awake()
    {
        m_movieTexture = GetComponent<MMT.MobileMovieTexture>();
        m_movieTexture.onFinished += OnFinished;
    }

    void OnFinished(MMT.MobileMovieTexture sender)
    {
        Debug.Log(sender.Path + " has finished ");
    }

    // Use this for initialization
    void Start()
    {
        if (m_movieTexture.isPlaying == false)
        {
            m_movieTexture.Play();
        }
    }
}
