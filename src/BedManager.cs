using System.Collections;
using UnityEngine;

/// <summary>
/// Click handler for a bed: a standing guest walks to the nearest reachable seat, a guest seated on
/// a _000 seat lies down, and a guest on any other seat is sent to a _000 seat first.
/// </summary>
public class BedManager : MonoBehaviour
{
    private Interactor ic;

    // Use this for initialization
    private void Start()
    {
        ic = GetComponent<Interactor>();
        if (ic != null)
        {
            ic.ClickHandlerCallback = OnSurrealClick;
        }
    }

    // Update is called once per frame
    private void Update()
    {
    }



    /// <summary>
    /// Builds the full hierarchy path, e.g. "/room/bed/seatleft_000". Seat identity is compared as
    /// Animator.StringToHash of this path, so renaming any ancestor changes the hash.
    /// </summary>
    public string GetPath(Transform current)
    {
        if (current.parent == null) return "/" + current.name;
        return GetPath(current.parent) + "/" + current.name;
    }

    /// <summary>
    /// Polls for up to 20 seconds after a move to a seat. Once the animator reports "sit" on one of
    /// this bed's _000 seats, it runs the click again so the guest lies down there.
    /// </summary>
    private IEnumerator LieDownWhenYouSit(Animator anim)
    {
        float fTimeStartedToLieDown = Time.time;
        while (Time.time - fTimeStartedToLieDown < 20.0f)
        {
            // This is checked only after a frame, so the "sit" flag set by the move can take
            // effect first.
            yield return new WaitForEndOfFrame();
            if (anim.GetBool("sit"))
            {
                int iChairHash = Hotspot.hotSunavi.MyChair();
                foreach (Transform trChild in transform.parent)
                {
                    // The && binds tighter than ||, so any "seatleft_000" child passes this test
                    // even without "bed" in its path.
                    if (GetPath(trChild).Contains("bed") && trChild.name.Contains("seatright_000") || trChild.name.Contains("seatleft_000"))
                    {
                        if (iChairHash == Animator.StringToHash(GetPath(trChild)))
                        {
                            // this is one we were trying to get to
                            // in fact this is where we are sitting right now
                            // and we want to lie down here, not on top of it
                            OnSurrealClick();
                            // Stops after one lie-down request, but the coroutine itself keeps
                            // polling until the 20 seconds are up.
                            break;
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// The optional target is unused here; the handler reads only the local avatar and this bed's
    /// seat children.
    /// </summary>
    private void OnSurrealClick(GameObject goTarget = null)
    {
        if (Hotspot.hotSunavi != null &&
            transform.parent != null)
        {
            Animator anim = Hotspot.hotSunavi.gameObject.GetComponent<Animator>();
            int iChairHash = Hotspot.hotSunavi.MyChair();
            // Hashes for the four seat children of this bed, used to match the "CurrentInteractor"
            // value that other animators report.
            int iFirstRight = Animator.StringToHash(Hotspot.hotSunavi.GetPath(transform.parent.FindChild("seatright_000")));
            int iFirstLeft = Animator.StringToHash(Hotspot.hotSunavi.GetPath(transform.parent.FindChild("seatleft_000")));
            int iSecondRight = Animator.StringToHash(Hotspot.hotSunavi.GetPath(transform.parent.FindChild("seatright_001")));
            int iSecondLeft = Animator.StringToHash(Hotspot.hotSunavi.GetPath(transform.parent.FindChild("seatleft_001")));
            int iOtherChair = 0;
            string sOtherChairTarget = string.Empty;

            int iOtherGuyCount = 0;
            // Scans every Animator in the scene, so an occupant of any seat counts as someone on,
            // not only occupants of this bed.
            Animator[] ans = FindObjectsOfType(typeof(Animator)) as Animator[];
            bool bSomeOneOn = false;
            bool bCanGetOut = true;
            if (ans != null)
            {
                foreach (Animator an in ans)
                {
                    // Guests who are not seated tell nothing about the bed, so iOtherChair keeps the other seated
                    // guest's seat.
                    if (an == anim || an.GetInteger("CurrentInteractor") == 0) continue;
                    iOtherChair = an.GetInteger("CurrentInteractor");
                    if (iOtherChair != 0)
                    {
                        // we found someone else in a chair
                        bSomeOneOn = true;
                        iOtherGuyCount++;
                    }
                    // With two or more other seated guests there is nowhere to shuffle anyone to,
                    // so no move target is kept.
                    if (iOtherGuyCount > 1)
                    {
                        sOtherChairTarget = string.Empty;
                        break;
                    }
                    if (iOtherChair == iFirstRight)
                    {
                        // left guy has to move to left
                        // please remember that they are misnomers; for some reason the names do not match reality
                        sOtherChairTarget = "seatright_001";
                    }
                    else if (iOtherChair == iSecondRight)
                    {
                        // left guy has to move to left
                        // please remember that they are misnomers; for some reason the names do not match reality
                        sOtherChairTarget = "seatright_000";
                    }
                    else if (iOtherChair == iFirstLeft)
                    {
                        // right guy has to move left.
                        sOtherChairTarget = "seatleft_001";
                    }
                    else if (iOtherChair == iSecondLeft)
                    {
                        // right guy has to move left.
                        sOtherChairTarget = "seatleft_000";
                    }
                }

            }

            // A chair hash of 0 means the local avatar is not seated.
            if (iChairHash == 0)
            {
                // standing

                if (sOtherChairTarget != string.Empty)
                {
                    // Pushes the other occupant onto the partner seat so the new guest can take
                    // theirs.
                    Hotspot.Router.RPC("BroadcastGotoCollider", PhotonTargets.All, GetPath(transform.parent.FindChild(sOtherChairTarget)), Hotspot.hotSunavi.name);
                }
                // A new guest looks for a seat only when no one else is seated; otherwise only the
                // shuffle above happens.
                if (!bSomeOneOn)
                {
                    // find nearest reachable seat
                    float fdistLowSoFar = float.PositiveInfinity;
                    Transform trTarget = null;
                    NavMeshPath ourpath = new NavMeshPath();
                    foreach (Transform trSeat in transform.parent)
                    {
                        if (trSeat.name.StartsWith("seat"))
                        {
                            // candidate seat spot
                            float distance = Vector3.Distance(Hotspot.hotSunavi.transform.position, trSeat.position);
                            // Finds the nearest seat whose adjusted destination has a NavMesh
                            // path. If none is reachable, nothing is sent.
                            if (distance < fdistLowSoFar)
                            {
                                Vector3 trCandidateDestination = Hotspot.hotSunavi.SeatAdjustedDestinationPosition(trSeat, Vector3.zero);
                                // possible new target
                                // check if wall in way
                                if (Hotspot.hotSunavi.gameObject.GetComponent<NavMeshAgent>().CalculatePath(trCandidateDestination, ourpath))
                                {
                                    // hooray, no walls in the way
                                    fdistLowSoFar = distance;
                                    trTarget = trSeat;
                                }
                            }
                        }
                    }
                    if (trTarget != null)
                    {
                        Hotspot.Router.RPC("BroadcastGotoCollider", PhotonTargets.All, GetPath(trTarget), Hotspot.hotSunavi.name);
                    }
                }
            }
            else
            {
                foreach (Transform trChild in transform.parent)
                {
                    // Only children on layer 11 are treated as seat colliders.
                    if (trChild.gameObject.layer == 11)
                    {
                        if (Animator.StringToHash(GetPath(trChild)) == iChairHash)
                        {
                            // Lying down starts only from a _000 seat. Other seats are first moved
                            // to _000 in the else branch.
                            if (trChild.name.EndsWith("_000"))
                            {
                                SurrealNavAgent.LieDownStages stage = SurrealNavAgent.LieDownStages.liedown_right_from_sit;
                                if (trChild.name.Contains("left"))
                                {
                                    stage = SurrealNavAgent.LieDownStages.liedown_left_from_sit;
                                }

                                // When someone else is seated, the lie-down uses the variant for
                                // the avatar's gender instead of the plain from-sit stage.
                                if (bSomeOneOn)
                                {
                                    // yet we're here to lie down, so people must be sitting on their target bed, time to move
                                    if (Hotspot.hotSunavi.bIsFemale)
                                    {
                                        // female
                                        if (trChild.name.Contains("left"))
                                            stage = SurrealNavAgent.LieDownStages.liedown_left_idle_to_feminine;
                                        else
                                            stage = SurrealNavAgent.LieDownStages.liedown_right_idle_to_feminine;
                                    }
                                    else
                                    {
                                        // male
                                        if (trChild.name.Contains("left"))
                                            stage = SurrealNavAgent.LieDownStages.liedown_left_idle_to_masculine;
                                        else
                                            stage = SurrealNavAgent.LieDownStages.liedown_right_idle_to_masculine;
                                    }

                                }
                                Hotspot.hotSunavi.MakeBedMove(stage);
                            }
                            else
                            {
                                // clicked on seat seated on, not on bed, get out of seat then
                                string sOurChairTarget = GetPath(trChild);
                                // iOtherChair holds the other seated guest's seat, if there is one.
                                if (iOtherChair != 0)
                                {
                                    // other guy in other chair, don't crash into him
                                    if (sOurChairTarget.Contains("left"))
                                    {
                                        // Swaps sides so the guest leaving the seat does not
                                        // target the seat the other guest is in.
                                        sOurChairTarget = sOurChairTarget.Replace("left", "right");
                                    }
                                    else
                                    {
                                        sOurChairTarget = sOurChairTarget.Replace("right", "left");
                                    }

                                }
                                // the transition animation will truly terminate at a _000 chair. _001 chairs have a big transition to 000 chairs moving distance
                                sOurChairTarget = sOurChairTarget.Replace("001", "000");
                                Hotspot.Router.RPC("BroadcastGotoCollider", PhotonTargets.All, sOurChairTarget, Hotspot.hotSunavi.name);
                                // Once the guest is sitting on the _000 seat, this follows up with
                                // the lie-down.
                                StartCoroutine(LieDownWhenYouSit(anim));
                            }
                        }
                    }
                }
            }
        }
    }
}
