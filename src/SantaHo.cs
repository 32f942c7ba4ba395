/*
 * Alternates an idle animation with a ho-ho animation and sound at random intervals. Start waits
 * one frame, seeds the random generator, then launches HoHoHo, which lets each ho-ho clip finish
 * before idling 30 to 90 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SantaHo : MonoBehaviour
{
    public AudioSource HoHoSource;

    public Animation anim;

    public float fTimeIdleStarted;

    public float fTimeTillNextHoHo;

    // Use this for initialization
    IEnumerator Start()
    {
        yield return 0;

        fTimeIdleStarted = Time.time;

        // Adding the name hash gives differently named objects started in the same tick different
        // seeds.
        UnityEngine.Random.seed = UnityEngine.Animator.StringToHash(name) + (int) System.DateTime.Now.Ticks;
        fTimeTillNextHoHo = UnityEngine.Random.Range(30.0f, 60.0f);

        anim = this.GetComponent<Animation>();

        StartCoroutine(HoHoHo());

    }

    IEnumerator HoHoHo()
    {

        while (true)
        {
            // Polls every tenth of a second so the ho-ho clip is never cut short by the idle clip.
            while (anim.IsPlaying("santa_hoho"))
            {
                yield return new WaitForSeconds(0.1f);
            }

            anim.Play("santa_idle");

            fTimeTillNextHoHo = UnityEngine.Random.Range(30.0f, 90.0f);

            yield return new WaitForSeconds(fTimeTillNextHoHo);

            anim.Play("santa_hoho");
            HoHoSource.Play();
        }
        
    }

}
