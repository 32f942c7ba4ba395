/*
 * Tracks one bowling pin's fall and keeps it in step with other players over Photon. Start records
 * the pin's resting pose, width and hierarchy path. FixedUpdate flags the first time PinDropped
 * reports a fall and sends pose, velocities and ball position to the others once through the
 * BowlingPinBroadcast RPC. Snapshots coming in through SetPinParameters are cached in the
 * Networked fields and applied on a later FixedUpdate if the pin has not fallen here. ResetPin
 * restores the resting pose and clears the flags, so the next fall is reported again.
 */
using System;
using System.Collections;
using UnityEngine;

public class BowlingPinController : MonoBehaviour
{
    /// <summary>
    /// Integer keys for the Photon hashtable packed in FixedUpdate and read in SetPinParameters;
    /// drift takes the implicit value 1002 after spinforce.
    /// </summary>
    public enum PinParameters
    {
        kinematic = 0,
        spinforce = 1001,
		drift,
		position = 1003,
		rotation = 1004,
		hook = 1005,
		angulardrag = 1006,
		velocity = 1007,
		lastaimposition = 1008,
		lastaimrotation = 1009,
		angularvelocity = 1010,
	    ballposition = 1011,
	};

    public bool StartFromDefault;
    public Transform BowlingBall;
    public Vector3 CenterOfMass;  // float vector
    
    /// <summary>
    /// Set together with bUpdatedNetwork on the first detected fall; both stay true until ResetPin,
    /// so each fall is broadcast once per reset.
    /// </summary>
    private bool bCollided;
    private string FullyQualifiedName = string.Empty;
    private bool bSynchedLocalPinFalls = true;
    private bool bSynchedRemotePinFalls = true;
    bool bUpdatedNetwork;

    private Rigidbody rigid;
    private Vector3 OriginalPinPosition;
    private Quaternion OriginalPinRotation;
    private Vector3 vOriginalForward;
    private float fPinWidth;
    private GameObject CenterMass;    
    private BowlingBallController ballController;
    /// <summary>
    /// Vector3.zero in these cached fields means nothing is pending, and FixedUpdate zeroes them
    /// again after using a snapshot.
    /// </summary>
    private Vector3 NetworkedBallPosition;
    private Vector3 NetworkedTransformPosition;
    private Quaternion NetworkedTransformRotation;
    private Vector3 NetworkedRigidVelocity;
    private Vector3 NetworkedAngularVelocity;

    // Use this for initialization
    void Start()
    {
        // get the needed components
        rigid = this.gameObject.GetComponent<Rigidbody>();

        // set it
        OriginalPinPosition = this.transform.position;
        OriginalPinRotation = this.transform.rotation;
        vOriginalForward = this.transform.forward;

        // get this
        ballController = BowlingBall.GetComponent<BowlingBallController>();

        // make sure it sleeps
        rigid.Sleep();

        // get the width
        fPinWidth = this.transform.GetComponent<Collider>().bounds.size.x;

        // get the fully qualified name of this object
        FullyQualifiedName = GetPath(this.transform);
    }

    /// <summary>
    /// Builds the slash-separated path from the root down; for example, a pin named Pin3 under a
    /// root object Lane1 gives "/Lane1/Pin3".
    /// </summary>
    string GetPath(Transform current)
    {
        if (current.parent == null)
            return "/" + current.name;
        return GetPath(current.parent) + "/" + current.name;
    }
    
    // Update is called once per frame
    void Update()
    {
        // fix pin position during aiming
        if (ballController && ballController.ballState == BowlingBallController.BowlingBallState.BeingAimed)
        {
            // Only position is held each frame while the ball is aimed; rotation is left as it is.
            this.transform.position = OriginalPinPosition;
        }
    }

    public void SetKinematic(bool bKinematic)
    {
        rigid.isKinematic = bKinematic;

    }

    void OldOnCollisionStay()
    {

        if (bCollided == false && bUpdatedNetwork == false)
        {
            if (PinDropped())
            {
                bCollided = true;
                bUpdatedNetwork = true;

                // pack it
                ExitGames.Client.Photon.Hashtable propsHash = new ExitGames.Client.Photon.Hashtable();
                propsHash[(int) PinParameters.position] = this.transform.position;
                propsHash[(int) PinParameters.rotation] = this.transform.rotation;
                propsHash[(int) PinParameters.velocity] = rigid.velocity;
                propsHash[(int) PinParameters.angularvelocity] = rigid.angularVelocity;
                propsHash[(int) PinParameters.ballposition] = BowlingBall.position;

                Hotspot.Router.RPC("BowlingPinBroadcast", PhotonTargets.Others, FullyQualifiedName, propsHash);
            }
        }
    }

    void FixedUpdate()
    {
        if (bCollided == false && bUpdatedNetwork == false && PinDropped())
        {
            bCollided = true;
            bUpdatedNetwork = true;

            // pack it
            ExitGames.Client.Photon.Hashtable propsHash = new ExitGames.Client.Photon.Hashtable();
            propsHash[(int) PinParameters.position] = this.transform.position;
            propsHash[(int) PinParameters.rotation] = this.transform.rotation;
            propsHash[(int) PinParameters.velocity] = rigid.velocity;
            propsHash[(int) PinParameters.angularvelocity] = rigid.angularVelocity;
            propsHash[(int) PinParameters.ballposition] = BowlingBall.position;

            // Sent only to the other clients, with the path from GetPath identifying this pin.
            Hotspot.Router.RPC("BowlingPinBroadcast", PhotonTargets.Others, FullyQualifiedName, propsHash);
        }

        // A cached snapshot is used only once the pin is simulated (not kinematic) and a non-zero
        // ball position has arrived; the flag is set first, so each snapshot is checked once.
        if (bSynchedRemotePinFalls == false && rigid.isKinematic == false && NetworkedBallPosition != Vector3.zero)
        {
            bSynchedRemotePinFalls = true;

            if (NetworkedTransformPosition != Vector3.zero)  // we've received a pin update
            {
                // if the networked pin hasn't fallen already
                if (bCollided == false)
                {
                    // A pin that has not fallen here is snapped to the remote pose and velocities,
                    // so both sides continue from the same state.
                    Debug.LogWarning( "need to adjust non moving pin " + this.transform.name);
                    // update our state appropriately, i.e. match the network's
                    this.transform.position = NetworkedTransformPosition;
                    this.transform.rotation = NetworkedTransformRotation;
                    rigid.velocity = NetworkedRigidVelocity;
                    rigid.angularVelocity = NetworkedAngularVelocity;
                }
                else  // if we've already fallen on our side, do nothing
                {
                    // A pin already falling locally keeps its own simulation, and the snapshot is
                    // discarded.
                    Debug.LogWarning("pin " + this.transform.name + " already moving");
                }

                // invalidate my cached updates
                NetworkedTransformPosition = Vector3.zero;
                NetworkedTransformRotation = Quaternion.identity;
                NetworkedRigidVelocity = Vector3.zero;
                NetworkedAngularVelocity = Vector3.zero;
                NetworkedBallPosition = Vector3.zero;
            }
        }
    }

    public void SetPinParameters(ExitGames.Client.Photon.Hashtable hashPinPropsIn)
    {
        // The snapshot is cached unless the pin is both flagged as fallen and still displaced; a
        // flagged pin that is back within range accepts updates again.
        if(bCollided == false || PinDropped() == false)
        { 
            // get values as opposed to the defaults
            Debug.LogWarning("network updated pin " + this.transform.parent.name + @"\" + this.transform.name + " at " + System.DateTime.Now);
            NetworkedTransformPosition = (Vector3) hashPinPropsIn[(int)PinParameters.position];
            NetworkedTransformRotation = (Quaternion) hashPinPropsIn[(int)PinParameters.rotation];
            NetworkedRigidVelocity = (Vector3) hashPinPropsIn[(int)PinParameters.velocity];
            NetworkedAngularVelocity = (Vector3) hashPinPropsIn[(int)PinParameters.angularvelocity];
            NetworkedBallPosition = (Vector3) hashPinPropsIn [(int) PinParameters.ballposition];

            // Applying the snapshot waits for FixedUpdate, which also needs a non-zero ball
            // position.
            bSynchedRemotePinFalls = false; // try it again when you know the ball position
        }
    }

    public void ResetPin()
    {
        bCollided = false;
        bUpdatedNetwork = false;
        bSynchedLocalPinFalls = true;
        this.transform.position = OriginalPinPosition;
        this.transform.rotation = OriginalPinRotation;
        rigid.Sleep();
    }

    public bool PinDropped()
    {
        bool bReturn = false;
        float fMoveDist = Vector3.Distance(this.transform.position, OriginalPinPosition);
        float fMoveRotate = Vector3.Angle(this.transform.forward, vOriginalForward);

        // A pin counts as down when its centre has moved more than half the width taken in Start
        // from the collider's world bounds, or when its forward axis has tilted more than 10
        // degrees. For example, with a width of 0.12, a 0.07 shift or a 15-degree lean returns
        // true.
        if (fMoveDist > (fPinWidth / 2.0f))
            bReturn = true;
        else if (fMoveRotate > 10.0f)
            bReturn = true;

        return bReturn;
    }
    
}
