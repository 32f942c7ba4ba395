/*
 * Provides the hooks a usable object exposes for networked use. There are actions for pickup and
 * owner destruction, a getter and setter for a Photon Hashtable of properties, and a full-name
 * delegate. There are also helpers that test the player's hand bones and set the object down on a
 * surface.
 */
using UnityEngine;
using System.Collections;
using System;

public class UsableObjectHandler : MonoBehaviour
{
    private GameObject m_myOwner;
    public GameObject goObjectOwner
    {
        get { return m_myOwner; }
        set { m_myOwner = value; }
    }

    public delegate ExitGames.Client.Photon.Hashtable GetUsableObjectPropertiesDelegate();
    public delegate string UsableObjectFullNameDelegate();

    /// <summary>
    /// Each of these action and delegate fields starts null until something assigns it, so invoking
    /// one that was never set throws.
    /// </summary>
    public System.Action<bool> ObjectPickedUp;
    public System.Action ObjectOwnerDestroyed;
    public System.Action<ExitGames.Client.Photon.Hashtable, bool> SetUsableObjectProperties;
    public UsableObjectHandler.GetUsableObjectPropertiesDelegate GetUsableObjectProperties;
    public UsableObjectHandler.UsableObjectFullNameDelegate UsableObjectFullName;
    public Vector3 vIdealPickupPosition = Vector3.zero;
    public bool ManagedByScene;
    public bool SurvivesActorDisconnet;

    // Use this for initialization
    private void Start() {
	
	}
	
	// Update is called once per frame
    private void Update() {
	
	}

    // Overridden by subclasses that wire them to the delegates above.
    public virtual void OnUsableObjectSync(ExitGames.Client.Photon.Hashtable hashUsableObjectProps) { }
    public virtual void OnOwnerObjectDestroyed() { }
    public virtual void OnObjectPickup(bool bWalkToBowlingSpot) { }

    public void OnSurrealClick(GameObject goTarget)
    {
    }

    /// <summary>
    /// Returns false if the player, its Animator or the left-hand bone is missing. Otherwise it is
    /// true only when the bone has more than eight children, so nine children gives true and eight
    /// gives false.
    /// </summary>
    public bool IsObjectInPlayerLeftHand(GameObject goPlayer)
    {
        bool bRetVal = false;
        if (goPlayer != null)
        {
            Animator a = goPlayer.GetComponent<Animator>();
            if (a != null)
            {
                Transform LeftHand = a.GetBoneTransform(HumanBodyBones.LeftHand);
                if (LeftHand != null)
                {
                    bRetVal = LeftHand.childCount > 8;
                }
            }
        }
        return bRetVal;
    }

    /// <summary>
    /// Works the same way as IsObjectInPlayerLeftHand, using the right-hand bone.
    /// </summary>
    public bool IsObjectInPlayerRightHand(GameObject goPlayer)
    {
        bool bRetVal = false;
        if (goPlayer != null)
        {
            Animator a = goPlayer.GetComponent<Animator>();
            if (a != null)
            {
                Transform RightHand = a.GetBoneTransform(HumanBodyBones.RightHand);
                if (RightHand != null)
                {
                    bRetVal = RightHand.childCount > 8;
                }
            }
        }
        return bRetVal;
    }

    /// <summary>
    /// Unparents the object so it stops following its holder, then places it at hitPoint raised by
    /// its renderer's half-height and copies trFound's rotation. For example, hit y 1.0 with
    /// extents.y 0.25 gives y 1.25. The object needs a Renderer.
    /// </summary>
    public void PutObjectDown(Transform trFound, Vector3 hitPoint)
    {
        gameObject.transform.parent = null;
        Vector3 vScratchPos = hitPoint;
        vScratchPos.y += gameObject.GetComponent<Renderer>().bounds.extents.y;
        gameObject.transform.position = vScratchPos;
        gameObject.transform.rotation = trFound.rotation;
    }
}
