/*
 * Runs a target mini game in which this object appears at random spots and sizes, then hides after
 * a timeout or a hit. Start waits until the local avatar exists, is initialized and is in a room,
 * seeds the random generator and then launches GameManager. Only the Photon master client moves
 * and scales the target; other clients idle in five-second waits. OnCollisionEnter plays a sound
 * and, on the master, records a hit while the target is visible, which ends the visible period
 * early.
 */
using UnityEngine;
using System.Collections;

public class DeckBallGame : Photon.MonoBehaviour
{
    public Vector2 XMinMax;
    public Vector2 YMinMax;
    public Vector2 ZMinMax;
    public float TargetScale;
    public bool ForceSingleLocation = false;
    public float TargetVisibleSeconds;
    public float TimeBetweenTargetsSeconds; //wait to show
    public AudioSource asource;

    private bool TargetMissed = true;

    // Use this for initialization
    IEnumerator Start()
    {
        while (Hotspot.hotSunavi == null)
        {
            yield return 0;
        }

        while (!Hotspot.hotSunavi.bInitialized)
        {
            yield return 0;
        }

        while (!Hotspot.bInRoom)
        {
            yield return 0;
        }

        // The seed mixes a hash of the avatar's name with the clock ticks. The unchecked cast
        // truncates the long tick count to int instead of throwing under checked arithmetic.
        Random.seed = (Animator.StringToHash(Hotspot.hotSunavi.name) + unchecked((int)System.DateTime.Now.Ticks));

        StartCoroutine(GameManager());
    }

    IEnumerator GameManager()
    {
        while (true)
        {
            //only MC runs the below code
            //just sitting back at host waiting for other players to hit targets
            if (!PhotonNetwork.isMasterClient)
            {
                yield return new WaitForSeconds(5f);
            }
            else
            {
                // The first wait uses the inspector value. Later waits use the 3 to 10 s value
                // drawn each round below.
                yield return new WaitForSeconds(TimeBetweenTargetsSeconds); //wait until target is visible

                // With ForceSingleLocation set, the master only repeats this wait, and the target
                // keeps its placed position and scale.
                if (!ForceSingleLocation)
                {

                    // Each round draws a visible span of 4 to 9 s and the gap before the next
                    // round. Scale is set only on x and y; z stays 1.
                    TargetVisibleSeconds = Random.Range(4f, 9f);
                    TimeBetweenTargetsSeconds = Random.Range(3f, 10f);

                    TargetScale = Random.Range(0.3f, 1.0f);
                    transform.localScale = new Vector3(TargetScale, TargetScale, 1);
                    transform.position = new Vector3(Random.Range(XMinMax.x, XMinMax.y),
                        Random.Range(YMinMax.x, YMinMax.y),
                        Random.Range(ZMinMax.x, ZMinMax.y));

                    float fTimeStartedShowingTarget = Time.time;
                    // Polls every 0.1 s and exits on a hit or when the visible span runs out.
                    // Example: with a span of 6 s and a hit at 2.3 s, the loop exits within about
                    // 0.1 s of the hit.
                    while (TargetMissed && Time.time - fTimeStartedShowingTarget < TargetVisibleSeconds)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }

                    if (!TargetMissed)
                    {
                        // Resets the hit flag so the next round starts as missed.
                        TargetMissed = true;
                    }

                    // Zero scale hides the target, and it also makes OnCollisionEnter ignore hits
                    // until the next placement.
                    transform.localScale = Vector3.zero; //hide
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnCollisionEnter(Collision other)
    {
        if (asource != null)
        {
            asource.Play();
        }

        if (PhotonNetwork.isMasterClient && this.transform.localScale != Vector3.zero)
        {
            TargetMissed = false;
        }
    }
}
