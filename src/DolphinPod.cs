/*
 * Spawns a pod of dolphins and a whale that surface at random points, timed and placed by the
 * Photon master client. Start caches surface bounds, waits for the location manager to load,
 * gathers the dolphin children, and on the master picks spawn and surface indices and broadcasts
 * them by RPC. After skipping its first frame, Update runs ProcessDolphins and ProcessWhales.
 * These spawn once an index is set and the scheduled time has passed, feed Animator floats while
 * the creatures are visible, and hide them once they sink. When a cycle ends only the master
 * reschedules and rebroadcasts, while every client clears its enabled flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DolphinPod : MonoBehaviour {

    private const float cfLengthOfDolphinAnim = 2.23f; // Hardcoded, and if the animation changes, change this item

	/// <summary>
	/// Planes the dolphins start from; each needs a Renderer, because GetRandomPointOnPlane draws
	/// positions inside its bounds.
	/// </summary>
	public Transform[] DolphinSpawnPoints;
    /// <summary>
    /// Planes the dolphins head for and the whale surfaces near; each needs a Renderer, read in
    /// Start and again while the whale is processed.
    /// </summary>
    public Transform[] DolphinSurfacePoints;
    /// <summary>
    /// Renderer bounds cached in Start, index-aligned with DolphinSurfacePoints, so the per-frame
    /// dolphin code reads bounds without calling GetComponent.
    /// </summary>
    private List<Bounds> DolphinSurfacePointBounds;

    public Transform[] WhaleSpawnPoints;

    /// <summary>
    /// Holds the transform and Animator of one dolphin child, filled in during Start.
    /// </summary>
    public class Dolphin {
        public Transform trDolphin;
        public Animator animDolphin;
        public ParticleEmitter peDolphin;
        public ParticleRenderer prDolphin;
    }

    public Transform twhale;
    public Transform trWhaleSpine;
    protected Animator awhale;
    protected ParticleEmitter peWhale;
    protected ParticleRenderer prWhale;

    /// <summary>
    /// Time.time after which the next appearance may start. It stays 0 until the master schedules
    /// one or SetInitialNetworkedSpawnPoints supplies it, so the first appearance happens as soon
    /// as valid indices exist.
    /// </summary>
    protected float fTimeToSeeDolphins;
    protected float fTimeToSeeWhale;
    /// <summary>
    /// True while a spawned group is on screen; it switches the Process methods between their spawn
    /// branch and their per-frame tracking branch.
    /// </summary>
    protected bool bDolphinsEnabled;
    protected bool bWhalesEnabled;
    protected float fStartedAt;
    protected float fLastTimeAt;

    protected int iFrameCount = -1;
    /// <summary>
    /// -1 means no index has been chosen yet; a creature spawns only when both of its indices are
    /// zero or more.
    /// </summary>
    protected int iDolphinSpawnPoint = -1;
    protected int iDolphinSurfacePoint = -1;
    protected int iWhaleSpawnPoint = -1;
    protected int iWhaleSurfacePoint = -1;
    protected List<Vector3> spawnPoints = new List<Vector3>();

    /// <summary>
    /// How many dolphins took part in the current spawn; ProcessDolphins ends the cycle when this
    /// many are inactive.
    /// </summary>
    private int iDolphinChildCount = 0;

    /// <summary>
    /// While true, the next Update only clears it, so processing starts one frame later.
    /// </summary>
    public bool bPseudoStart = true;

    public List<Dolphin> myDolphins;


    /// <summary>
    /// Master only: picks new dolphin spawn and surface indices. An empty array leaves its index
    /// unchanged, which is -1 at first.
    /// </summary>
    void CreateInitialDolphinSpawnPoints() {

        if (DolphinSpawnPoints.Length > 0) {
            iDolphinSpawnPoint = UnityEngine.Random.Range(0, DolphinSpawnPoints.Length - 1);
        }

        if (DolphinSurfacePoints.Length > 0) {
            // With fewer than three surface points the choice is 0 or 1 by tick parity, and a
            // single surface point is always 0.
            if ((DolphinSurfacePoints.Length) < 3) {
                iDolphinSurfacePoint = ((DateTime.Now.Ticks % DolphinSurfacePoints.Length) == 0 ? 0 : 1);
            } else {
                iDolphinSurfacePoint = UnityEngine.Random.Range(0, DolphinSurfacePoints.Length - 1);
            }
        }
    }

    /// <summary>
    /// Master only: picks a whale spawn index, then the dolphin surface point nearest to it by
    /// straight-line distance, with ties kept at the lower index. With no surface points the
    /// surface index keeps its old value.
    /// </summary>
    void CreateInitialWhaleSpawnPoints() {

        if (WhaleSpawnPoints.Length > 0) {
            iWhaleSpawnPoint = UnityEngine.Random.Range(0, WhaleSpawnPoints.Length - 1);
        }

        float fSmallestDistance = float.PositiveInfinity;
        // With no whale spawn points iWhaleSpawnPoint stays -1 and no surface point is chosen.
        for (int i = 0; WhaleSpawnPoints.Length > 0 && i < DolphinSurfacePoints.Length; ++i) {
            float fDistance = Vector3.Distance(WhaleSpawnPoints[iWhaleSpawnPoint].position, DolphinSurfacePoints[i].position);
            if (fDistance < fSmallestDistance) {
                iWhaleSurfacePoint = i;
                fSmallestDistance = fDistance;
            }
        }
    }

    /// <summary>
    /// Copies the given indices and timers over this pod's own, with no range check; an index of -1
    /// keeps that creature from spawning.
    /// </summary>
    public void SetInitialNetworkedSpawnPoints(int iNetDolphinSpawnPoint, int iNetDolphinSurfacePoint, int iNetWhaleSpawnPoint, int iNetWhaleSurfacePoint, float fNetTimeToSeeDolphins, float fNetTimeToSeeWhale) {
        iDolphinSpawnPoint = iNetDolphinSpawnPoint;
        iDolphinSurfacePoint = iNetDolphinSurfacePoint;
        iWhaleSpawnPoint = iNetWhaleSpawnPoint;
        iWhaleSurfacePoint = iNetWhaleSurfacePoint;

        fTimeToSeeDolphins = fNetTimeToSeeDolphins;
        fTimeToSeeWhale = fNetTimeToSeeWhale;
    }

    IEnumerator Start() {
        // The bounds cache is filled before the waits below; a surface point without a Renderer
        // throws here.
        DolphinSurfacePointBounds = new List<Bounds>(DolphinSurfacePoints.Length);


        for (int i = 0; i < DolphinSurfacePoints.Length; ++i) {
            DolphinSurfacePointBounds.Add(DolphinSurfacePoints[i].GetComponent<Renderer>().bounds);
        }


		// Polls every 0.1 s until the player agent exists, then its location manager, then the
		// loaded flag, in that order, because each test reads the object checked before it.
		while (Hotspot.hotSunavi == null) {
			yield return new WaitForSeconds(0.1f);
		}

		while (Hotspot.hotSunavi.monoLocationManager == null) {
			yield return new WaitForSeconds(0.1f);
		}

		while (Hotspot.hotSunavi.monoLocationManager.bLocationsLoaded == false) {
			yield return new WaitForSeconds(0.1f);
		}

		myDolphins = new List<Dolphin>();
		foreach (Transform trDolphin in transform) {
			// Children whose name starts with "dolphin", in any case, become dolphins, but only
			// when they contain the dolphin_full/main/spline path.
			if (trDolphin.name.ToLower().StartsWith("dolphin")) {
				Dolphin myDolphin = new Dolphin();
				myDolphin.trDolphin = trDolphin;
				myDolphin.animDolphin = trDolphin.GetComponent<Animator>();
				Transform trDolphinSpine = trDolphin.Find("dolphin_full/main/spline");
				if (trDolphinSpine != null) {
					myDolphins.Add(myDolphin);
				}
			}
		}
        awhale = twhale.GetComponent<Animator>();

        // Reseeds Unity's random generator from the clock; the cast keeps only the low 32 bits of
        // the tick count.
        UnityEngine.Random.seed = (int)DateTime.Now.Ticks;

        // Only the master chooses positions; other clients keep their indices at -1 until
        // SetInitialNetworkedSpawnPoints gives them values.
        if (PhotonNetwork.isMasterClient == true) {
            fStartedAt = Time.time;
            CreateInitialDolphinSpawnPoints();
            CreateInitialWhaleSpawnPoints();

            Hotspot.Router.RPC(
                "DolphinAndWhaleSpawnPoints", 
                PhotonTargets.Others, 
                iDolphinSpawnPoint, 
                iDolphinSurfacePoint, 
                iWhaleSpawnPoint, 
                iWhaleSurfacePoint,
                fTimeToSeeDolphins,
                fTimeToSeeWhale
            );
        }
    }
	
	void ProcessDolphins() {

        if (bDolphinsEnabled == false) {      // NOT enabled right now

            // See when enabled
            if (iDolphinSpawnPoint >= 0 && iDolphinSurfacePoint >= 0 && Time.time > fTimeToSeeDolphins && myDolphins != null) {

				if (myDolphins != null) {
					
					foreach (Dolphin myDolphin in myDolphins) {
						

                        // Counts up once per dolphin per spawn, capped at the dolphin count; the
                        // disable check below compares against it.
                        if (iDolphinChildCount < myDolphins.Count) {
                            iDolphinChildCount++;
                        }



                        // Set up position
                        myDolphin.trDolphin.position = GetRandomPointOnPlane(DolphinSpawnPoints[iDolphinSpawnPoint], true);

                        // Set up rotation
                        Vector3 vDest = GetRandomPointOnPlane(DolphinSurfacePointBounds[iDolphinSurfacePoint], DolphinSurfacePoints[iDolphinSurfacePoint].position.y, true);
                        // The target is flattened to the dolphin's own height so the facing stays
                        // level; from (0,-5,0) toward (3,0,4) the direction is (0.6,0,0.8).
                        Vector3 vDir = (new Vector3(vDest.x, myDolphin.trDolphin.position.y, vDest.z) - myDolphin.trDolphin.position).normalized;
                        Quaternion targetRotation = Quaternion.LookRotation(vDir);



                        // Enable dolphin on scene
                        if (myDolphin.trDolphin.gameObject.activeSelf == false) {
                            myDolphin.trDolphin.gameObject.SetActive(true);
                            // Rotate it
                            myDolphin.trDolphin.rotation = targetRotation;
                            // After facing the destination, the dolphin is given a half turn about
                            // its own up axis.
                            myDolphin.trDolphin.Rotate(Vector3.up, 180f);

							// Seeds the Animator depth float with the start height before tracking
							// begins.
							myDolphin.animDolphin.SetFloat("depth", myDolphin.trDolphin.position.y);
						}
					}
				}



                
                // With an empty dolphin list, the next frame finds 0 inactive against a count of 0
                // and ends the cycle at once.
                bDolphinsEnabled = true;
			}

		} else {                                // They ARE enabled right now

            // Counts dolphins that are hidden, whether from before or just now. With three
            // dolphins, once all three are hidden, 3 == 3 and the cycle ends.
            int iNeededCount = 0;
            // Check every frame while enabled and disable when/if 
            // past the off time and down into the down animation state
            if (myDolphins != null) {
                foreach (Dolphin myDolphin in myDolphins) {
                    if (myDolphin.trDolphin.gameObject.activeSelf == false) {
                        ++iNeededCount;
                        continue;
                    }

                    myDolphin.animDolphin.SetFloat("depth", myDolphin.trDolphin.position.y);
                    AnimatorStateInfo currentState = myDolphin.animDolphin.GetCurrentAnimatorStateInfo(0);
                    // A dolphin is hidden only when its current state is tagged down and it has
                    // sunk below y = -400.
                    if (currentState.IsTag("down") == true) {

                        if (myDolphin.trDolphin.position.y < -400.0f) {
                            myDolphin.trDolphin.gameObject.SetActive(false);
                            ++iNeededCount;
                        }
                        
                    }

                    if (currentState.IsTag("jump")) {

                        // The first frame of a jump state in which the dolphin is over the surface
                        // bounds (x and z only) stamps timesurfaced; a nonzero stamp marks it as
                        // already surfaced.
                        if (IsPointOnPlane(DolphinSurfacePointBounds[iDolphinSurfacePoint], myDolphin.trDolphin.position) 
                            && myDolphin.animDolphin.GetFloat("timesurfaced") == 0) {
                            myDolphin.animDolphin.SetFloat("timesurfaced", Time.timeSinceLevelLoad);
                            myDolphin.animDolphin.SetFloat("timeonsurface", 0);
                        }

                        // timeonsurface is the time elapsed since that stamp; surfacing at 12.0 s
                        // with the clock now at 13.5 s gives 1.5.
                        if (myDolphin.animDolphin.GetFloat("timesurfaced") != 0) {
                            myDolphin.animDolphin.SetFloat("timeonsurface", Time.timeSinceLevelLoad - myDolphin.animDolphin.GetFloat("timesurfaced"));
                        }

                    } else {
						// Outside a jump state both floats go back to 0, so the next jump can
						// stamp again.
						if(myDolphin.trDolphin.gameObject.activeSelf == true ) {
							myDolphin.animDolphin.SetFloat("timesurfaced", 0);
							myDolphin.animDolphin.SetFloat("timeonsurface", 0);
						}
					}
                } // End foreach dolphin

            } // End dolphin null check






            // Runs on every client; the master additionally reschedules and sends new values.
            if (iNeededCount == iDolphinChildCount) {

                if (PhotonNetwork.isMasterClient == true) {
                    // Reset time to see dolphin
                    fTimeToSeeDolphins = (float)(Time.time + UnityEngine.Random.Range(30, 60));
                    // Only the dolphin indices are redrawn; the whale values are sent unchanged,
                    // since the RPC carries all six values.
                    CreateInitialDolphinSpawnPoints();

                    // Send the new spawn points out to all connected clients
                    Hotspot.Router.RPC(
                        "DolphinAndWhaleSpawnPoints", 
                        PhotonTargets.Others, 
                        iDolphinSpawnPoint, 
                        iDolphinSurfacePoint, 
                        iWhaleSpawnPoint, 
                        iWhaleSurfacePoint,
                        fTimeToSeeDolphins,
                        fTimeToSeeWhale
                    );
                }

                bDolphinsEnabled = false;
            }
		}
	}

    /// <summary>
    /// Reports whether a point is clear of every direct child of this pod, active or not. A child
    /// at the exact point, or closer than the magnitude of its local scale, closes it; a child
    /// scaled (1,1,1) blocks points within about 1.73 units.
    /// </summary>
    public bool LocationOpen(Vector3 v3) {
        bool bLocationOpen = true;
        foreach (Transform trLocation in transform) {
            if (trLocation.position == v3) {
                bLocationOpen = false;
                break;
            }
            if (Math.Abs(Vector3.Distance(trLocation.position, v3)) < trLocation.localScale.magnitude) {
                bLocationOpen = false;
                break;
            }
        }
        return bLocationOpen;
    }

    /// <summary>
    /// Returns the plane's position with x and z drawn uniformly from its Renderer bounds, keeping
    /// the plane's y. When bNoDupes is true the first draw is returned; otherwise up to five draws
    /// are tried until LocationOpen accepts one, and the fifth is returned if none is accepted.
    /// </summary>
    public Vector3 GetRandomPointOnPlane(Transform trPlane, bool bNoDupes) {
        Vector3 vRandom = trPlane.transform.position;
        for (int i = 0; i < 5; ++i) {
            vRandom.x = UnityEngine.Random.Range(trPlane.GetComponent<Renderer>().bounds.min.x, trPlane.GetComponent<Renderer>().bounds.max.x);
            vRandom.z = UnityEngine.Random.Range(trPlane.GetComponent<Renderer>().bounds.min.z, trPlane.GetComponent<Renderer>().bounds.max.z);
            if (bNoDupes == true) {
                break;
            } else if (LocationOpen(vRandom) == true) {
                break;
            }
        }

        return vRandom;
    }

    /// <summary>
    /// Same draw as the Transform overload, but from the given bounds, with y set to fY.
    /// </summary>
    public Vector3 GetRandomPointOnPlane(Bounds bounds, float fY, bool bNoDupes) {
        Vector3 vRandom = Vector3.zero;
        vRandom.y = fY;
        for (int i = 0; i < 5; ++i) {
            vRandom.x = UnityEngine.Random.Range(bounds.min.x, bounds.max.x);
            vRandom.z = UnityEngine.Random.Range(bounds.min.z, bounds.max.z);
            if (bNoDupes == true) {
                break;
            } else if (LocationOpen(vRandom) == true) {
                break;
            }
        }

        return vRandom;
    }

    /// <summary>
    /// Tests only x and z against the plane's Renderer bounds, edges included; y is ignored, so a
    /// point far below the plane still counts.
    /// </summary>
    public bool IsPointOnPlane(Transform trPlane, Vector3 point) {
        bool bPointOnPlane = false;
        if (point.x <= trPlane.GetComponent<Renderer>().bounds.max.x) {
            if (point.x >= trPlane.GetComponent<Renderer>().bounds.min.x) {
                if (point.z <= trPlane.GetComponent<Renderer>().bounds.max.z) {
                    if (point.z >= trPlane.GetComponent<Renderer>().bounds.min.z) {
                        bPointOnPlane = true;
                    }
                }
            }
        }
        return bPointOnPlane;
    }

    public bool IsPointOnPlane(Bounds bounds, Vector3 point) {
        bool bPointOnPlane = false;
        if (point.x <= bounds.max.x) {
            if (point.x >= bounds.min.x) {
                if (point.z <= bounds.max.z) {
                    if (point.z >= bounds.min.z) {
                        bPointOnPlane = true;
                    }
                }
            }
        }
        return bPointOnPlane;
    }



    /// <summary>
    /// Same cycle as ProcessDolphins for the single whale, except that its surface bounds are read
    /// from the Renderer each frame and it sinks to -450 before hiding.
    /// </summary>
    void ProcessWhales() {

        if (bWhalesEnabled == false) {

            if (iWhaleSpawnPoint >= 0 && iWhaleSurfacePoint >= 0 && twhale != null && Time.time > fTimeToSeeWhale) {
                twhale.position = GetRandomPointOnPlane(WhaleSpawnPoints[iWhaleSpawnPoint], true);

                // The whale heads for a point on the surface plane chosen as nearest to its spawn
                // point.
                Vector3 vDest = GetRandomPointOnPlane(DolphinSurfacePoints[iWhaleSurfacePoint], true);
                Vector3 vDir = (new Vector3(vDest.x, twhale.position.y, vDest.z) - twhale.position).normalized;
                Quaternion targetRotation = Quaternion.LookRotation(vDir);

                // Enable whale on scene
                if (twhale.gameObject.activeSelf == false) {
                    twhale.gameObject.SetActive(true);
                    // Rotate it
                    twhale.rotation = targetRotation;
                    twhale.Rotate(Vector3.up, 180f);

                    awhale.SetFloat("depth", twhale.position.y);
                }

                bWhalesEnabled = true;
            }
                
        } else {

            if (twhale != null) {
                awhale.SetFloat("depth", twhale.position.y);
                AnimatorStateInfo currentState = awhale.GetCurrentAnimatorStateInfo(0);
                if (currentState.IsTag("down") == true) {
                    if (twhale.position.y < -450) {
                        twhale.gameObject.SetActive(false);
                    }
                }

                if (currentState.IsTag("jump")) {

                    if (IsPointOnPlane(DolphinSurfacePoints[iWhaleSurfacePoint], twhale.position)
                        && awhale.GetFloat("timesurfaced") == 0) {
                        awhale.SetFloat("timesurfaced", Time.timeSinceLevelLoad);
                        awhale.SetFloat("timeonsurface", 0);
                    }

                    if (awhale.GetFloat("timesurfaced") != 0) {
                        awhale.SetFloat("timeonsurface", Time.timeSinceLevelLoad - awhale.GetFloat("timesurfaced"));
                    }

                } else {
					if(twhale.gameObject.activeSelf == true) {
						awhale.SetFloat("timesurfaced", 0);
						awhale.SetFloat("timeonsurface", 0);
					}
				}

                // Hiding happens above in the same frame, so the reschedule runs on the frame the
                // whale sinks past -450.
                if (twhale.gameObject.activeSelf == false) {

                    if (PhotonNetwork.isMasterClient == true) {
                        fTimeToSeeWhale = (float)(Time.time + UnityEngine.Random.Range(30, 60));
                        CreateInitialWhaleSpawnPoints();

                        Hotspot.Router.RPC(
                            "DolphinAndWhaleSpawnPoints", 
                            PhotonTargets.Others, 
                            iDolphinSpawnPoint, 
                            iDolphinSurfacePoint, 
                            iWhaleSpawnPoint, 
                            iWhaleSurfacePoint,
                            fTimeToSeeDolphins,
                            fTimeToSeeWhale
                        );
                    }

                    bWhalesEnabled = false;
                }
            }

        }
    }

	/// <summary>
	/// Both processors run on every client; only their scheduling parts are limited to the master.
	/// </summary>
	void Update () {

        if (bPseudoStart == true) {
            bPseudoStart = false;
        }
        else {

		    ProcessDolphins();
		    ProcessWhales();
        }

	}
}
