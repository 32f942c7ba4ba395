/*
 * Networked thrown object, such as a ball, plane, rocket, balloon or emoji. Only the owning client
 * simulates it, because other clients' copies are made kinematic. On its first physics step, the
 * owner aims it at a point ahead of the player's head, with speed scaled by head pitch and object
 * type. Collisions schedule a single network destroy. Target hits are counted in a room custom
 * property, and the first hit shows a tutorial once per device. OnPhotonInstantiate sets the
 * object's name from instantiation data, and the name checks here depend on that name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine.VR;

public class BallThrower : Photon.MonoBehaviour
{
    /// <summary>
    /// This is the base launch speed. The throw changes it in place, which happens once per
    /// instance.
    /// </summary>
    public float ShotPower = 7f;
    /// <summary>
    /// Seconds from a collision to the destroy call. Balloons wait twice this long.
    /// </summary>
    public float WaitToDestroy = 4f;
    /// <summary>
    /// Distance along the head's up axis added to the aim point, which raises the throw.
    /// </summary>
    public float HeadTiltIncrease = 0.5f;
    public bool bBallThrown = false;
    public float fAngleOffset = 0;
    public float fFraction = 0f;
    public float fRatio = 0f;
    /// <summary>
    /// Makes PhotonNetwork.Destroy run only once, even though every collision starts another
    /// delayed destroy.
    /// </summary>
    bool bDestroyEventSent = false;

    private Vector3 vOldVelocity;
    private Rigidbody rigid;
    public float fTimeBallThrown = 0.0f;
    // Use this for initialization
    void Awake()
    {
        rigid = GetComponent<Rigidbody>();
        if (photonView.isMine)
        {
            // Turns the object to face back toward the owner's camera.
            transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward);
        }
        else
        {
            if (rigid != null)
            {
                // Remote copies are made kinematic so this client's physics does not move them.
                // The same flag keeps FixedUpdate from launching them.
                rigid.isKinematic = true;
            }
        }
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void FixedUpdate()
    {
        // bBallThrown is set before the name check, so a body that fails the check on its first
        // step is never launched later.
        if ((!bBallThrown) && (!rigid.isKinematic))
        {
            bBallThrown = true;
            if (rigid != null)
            {
                // The object launches only if its name contains the local player's name, which
                // OnPhotonInstantiate set.
                if ((Hotspot.hotSunavi != null) && Hotspot.hotSunavi.bInitialized && (name.Contains(Hotspot.hotSunavi.name)))
                {
                    // The head transform comes from the OVR rig's center eye anchor, with the
                    // Cardboard head as the fallback.
                    Transform trHead = Hotspot.hotSunavi.monoLocationManager.GoOvrPlayer.transform.Find("TrackingSpace/CenterEyeAnchor");
                    if (trHead == null)
                    {
                        trHead = SurrealCameraInfoManager.cardboardHead.transform;
                    }
                    Vector3 v3Angles = trHead.localEulerAngles;
                    if (SurrealCameraInfoManager.InCardboardMode)
                    {
                        v3Angles = SurrealCameraInfoManager.CardboardCameraRotation().eulerAngles;
                    }
                    // Pitch is rounded and wrapped to 0–359. Unity pitch is positive when looking
                    // down. Looking down 30° gives ratio 0.667, so the power is 7 − 4 = 3. Looking
                    // up 30° (330) gives 7 + 4 = 11. At 45° or more the full ±6 applies.
                    fAngleOffset = (int)Mathf.RoundToInt(v3Angles.x) % 360;
                    if (fAngleOffset < 180f)
                    {
                        fRatio = fAngleOffset / 45f;
                        fFraction = Mathf.Min(1f, fRatio);
                        ShotPower -= fFraction * 6f;
                    }
                    else
                    {
                        fRatio = (360f - fAngleOffset) / 45f;
                        fFraction = Mathf.Min(1f, fRatio);
                        ShotPower += fFraction * 6f;
                    }

                    // fRatio is never negative, so the distance is 4 × (1 + fRatio). For ratio
                    // 0.667 the aim point is 6.67 units ahead plus the upward offset.
                    Vector3 v3ShootPoint = trHead.position + (trHead.forward * Mathf.Max(4f, 4f * (1f + fRatio))) + (trHead.up * HeadTiltIncrease);
                    Vector3 v3Dir = (v3ShootPoint - transform.position).normalized;
                    // Type multipliers apply after the pitch change. For example, a level
                    // paperplane gets 7 × 1.2 = 8.4. "paperplane" is tested before "woodplane",
                    // and both contain "plane".
                    if (rigid.name.Contains("paperplane"))
                    {
                        ShotPower *= 1.2f;
                    }
                    else if (rigid.name.Contains("woodplane"))
                    {
                        ShotPower *= 1.4f;
                    }
                    else if (rigid.name.Contains("rocket"))
                    {
                        ShotPower *= 2f;
                    }
                    rigid.velocity = v3Dir * ShotPower;
                    vOldVelocity = rigid.velocity;
                    // Spin torque is added only when the name contains none of "plane", "rocket"
                    // or "emoji".
                    if (!rigid.name.Contains("plane") && (!rigid.name.Contains("rocket")) && (!rigid.name.Contains("emoji")))
                    {
                        rigid.AddTorque(-transform.right * 30f);
                    }
                }
            }
        }
    }

    public void DissapearBall()
    {
        if (photonView.isMine)
        {
            if (!bDestroyEventSent)
            {
                bDestroyEventSent = true;
                PhotonNetwork.Destroy(gameObject);
            }
        }
    }

    void OnCollisionEnter(Collision other)
    {
        if (photonView.isMine)
        {
            // Every collision on the owner starts a delayed destroy, and bDestroyEventSent keeps
            // only one from taking effect.
            StartCoroutine(WaitToDestroyBall());
            if (other.collider.name.Contains("target"))
            {
                int iBallsHit = 1;

                // Read-modify-write on the room properties. The count starts at 1 when the key is
                // absent and otherwise adds 1 to the stored value.
                ExitGames.Client.Photon.Hashtable customProps = PhotonNetwork.room.customProperties;
                if (customProps == null)
                {
                    customProps = new ExitGames.Client.Photon.Hashtable();
                }
                else
                {
                    if (customProps.ContainsKey("BallsHitDuringGame"))
                    {
                        iBallsHit = (int)customProps["BallsHitDuringGame"];
                        iBallsHit++;
                    }
                }
                customProps["BallsHitDuringGame"] = iBallsHit;
                PhotonNetwork.room.SetCustomProperties(customProps);
                // The tutorial coroutine runs on the player's agent, so it keeps running after
                // this object is destroyed.
                if ((iBallsHit == 1) && (!PlayerPrefs.HasKey("TargetPracticeSeen")))
                {
                    Hotspot.hotSunavi.StartCoroutine(ShowTutorial());
                }
            }
        }
    }

    IEnumerator WaitToDestroyBall()
    {
        yield return new WaitForSeconds(WaitToDestroy);
        if (name.Contains("balloon"))
        {
            yield return new WaitForSeconds(WaitToDestroy);
        }
        DissapearBall();
    }

    void OnPhotonInstantiate(PhotonMessageInfo phinfo)
    {
        if (phinfo != null)
        {
            // The first instantiation-data item becomes this object's name.
            object[] aobData = gameObject.GetPhotonView().instantiationData;
            if ((aobData != null) && (aobData.Length > 0))
            {
                name = (string)aobData[0];
            }
        }
    }

    IEnumerator ShowTutorial()
    {
        GameObject goTeach = GameObject.Find("PoolGameStarter/targetpractice");
        if (goTeach != null)
        {
            goTeach.GetComponent<Renderer>().enabled = true;
        }
        // The seen flag is saved before the null check, so the tutorial counts as seen even when
        // its object is missing.
        PlayerPrefs.SetString("TargetPracticeSeen", "true");
        if (goTeach == null)
        {
            yield break;
        }
        // Places the panel 2 units in front of the player and 1.9 units up, facing the camera, for
        // 15 seconds.
        goTeach.transform.position = Hotspot.hotSunavi.transform.position + (Hotspot.hotSunavi.transform.forward * 2f) + (Hotspot.hotSunavi.transform.up * 1.9f);
        goTeach.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward);
        goTeach.GetComponent<Renderer>().enabled = true;
        yield return new WaitForSeconds(15f);
        goTeach.GetComponent<Renderer>().enabled = false;
    }
}
