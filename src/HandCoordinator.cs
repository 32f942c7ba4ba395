/*
 * Syncs one tracked hand's pose over Photon using Leap hand data. Update makes a single lookup for
 * a HandController under the avatar's OVR player. OnPhotonSerializeView runs SerializeOurLeapData
 * only after that lookup has found a controller, on the sending side and on the receiving side
 * alike. The writer hides this object unless an allowed hand is tracked, copies the wrist position
 * and palm rotation of the graphics hand on the same side as the object's name, and streams every
 * finger bone rotation. The reader fills five lists of four rotations. OnPhotonInstantiate names
 * the object, and IsLeft comes from that name.
 */
using UnityEngine;
using System.Collections.Generic;

public class HandCoordinator : Photon.MonoBehaviour
{
	
    public HandController handy;
    public bool bHandControllerChecked = false;

	public bool IsLeft = false;

	public List<Quaternion> Thumb;

	public List<Quaternion> Index;

	public List<Quaternion> Middle;

	public List<Quaternion> Ring;

	public List<Quaternion> Pinky;

	void Awake()
	{
        // The copy owned by this client stays enabled, so its Update looks up the
        // HandController.
        if (photonView.isMine == true)
        {

            enabled = true;
        }		
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
        // The flag ends the lookup after the first attempt made once the OVR player exists, even
        // if no HandController is found.
        if (!bHandControllerChecked && handy == null && Hotspot.hotSunavi != null && Hotspot.hotSunavi.monoLocationManager != null && Hotspot.hotSunavi.monoLocationManager.GoOvrPlayer != null)
        {
            handy = Hotspot.hotSunavi.monoLocationManager.GoOvrPlayer.GetComponentInChildren<HandController>();

            bHandControllerChecked = true;
        }
    }

	void SerializeOurLeapData(PhotonStream stream, PhotonMessageInfo info)
	{
        bool bValidFrame = false;
		if (stream.isWriting && handy != null)
		{
            //check for valid data first, if we don't have any we stop sending
			Leap.Frame f = handy.GetFrame();

            if (f != null && f.IsValid)
            {
                foreach (Leap.Hand h in f.Hands)
                {
                    // A single allowed hand in the frame is enough to mark the frame valid.
                    if (!PelriRa.Bones.HandUtil.AllowHand(h))
                    {
                        continue;
                    }

                    bValidFrame = true;
                }
            }

            if (!bValidFrame)
            {
                // With no allowed hand, the object is hidden by zero scale and nothing is written
                // to the stream.
                this.transform.localScale = Vector3.zero;
            }
            else
            {
                HandModel[] hands = handy.GetAllGraphicsHands();

                //find our proper hand.
                bool bFoundAValidPair = false;
                // IsLeft is recomputed from the object's name on every write, so the side follows
                // whatever name OnPhotonInstantiate set.
                IsLeft = this.gameObject.name.ToLower().Contains("-left");
                foreach (HandModel h in hands)
                {

                    // Only graphics hands on this object's side are used. If several match, each
                    // writes its rotations, and the transform keeps the last one.
                    if (h.GetLeapHand().IsLeft != IsLeft)
                    {
                        continue;
                    }

                    bFoundAValidPair = true;

                    this.transform.position = h.GetWristPosition();
                    this.transform.rotation = h.GetPalmRotation();



                    // The write count is the number of fingers times the bones per finger. The
                    // reader expects exactly 5 × 4 = 20 rotations, so the hand model must match
                    // that layout for the stream to stay aligned.
                    for (int i = 0; i < h.fingers.Length; ++i)
                    {
                        for (int j = 0; j < h.fingers[i].bones.Length; ++j)
                        {
                            Quaternion q = h.fingers[i].GetBoneRotation(j);
                            stream.Serialize(ref q);
                        }
                    }
                }

                if (!bFoundAValidPair)
                {
                    this.transform.localScale = Vector3.zero;
                }
                else
                {
                    this.transform.localScale = Vector3.one;
                }
            }

		}
        else if (name.Contains(info.sender.name))
		{
			// Reading happens only when this object's name contains the sender's name. The loop
			// reads 20 rotations in finger-major order, where i picks the finger list and j the
			// bone. Each list must already hold at least four entries, because the indexer does
			// not grow a List.
			for (int i = 0; i < 5; ++i)
			{
				for (int j = 0; j < 4; ++j)
				{
					Quaternion q = Quaternion.identity;
					stream.Serialize(ref q);

					switch (i)
					{
					case 0:
						Thumb[j] = q;
						break;
					case 1:
						Index[j] = q;
						break;
					case 2:
						Middle[j] = q;
						break;
					case 3:
						Ring[j] = q;
						break;
					case 4:
						Pinky[j] = q;
						break;
					}
				}
			}
		}
	}
	void OldSerializeOurLeapData(PhotonStream stream, PhotonMessageInfo info)
	{

        bool bValidFrame = false;
		bool bIsLeft = false;
		Quaternion palmRot = Quaternion.identity;
		Vector3 wristPos = Vector3.zero;
		// The 5 × 4 array matches the fixed reading loop below.
		Quaternion[,] fingBoneRot = new Quaternion[5,4];
		if (stream.isWriting)
		{
            //check for valid data first, if we don't have any we stop sending
			Leap.Frame f = handy.GetFrame();
            if (f != null && f.IsValid)
            {
                foreach (Leap.Hand h in f.Hands)
                {
                    if (!PelriRa.Bones.HandUtil.AllowHand(h))
                    {
                        continue;
                    }

                    bValidFrame = true;
                }

            }

            if (bValidFrame)
            {

                // For every graphics hand, the writer sends a side flag, the palm rotation, the
                // wrist position and then the bone rotations, in that order.
                HandModel[] hands = handy.GetAllGraphicsHands();

                foreach (HandModel h in hands)
                {
                    bIsLeft = h.GetLeapHand().IsLeft;
                    stream.Serialize(ref bIsLeft);

                    palmRot = h.GetPalmRotation();
                    stream.Serialize(ref palmRot);

                    wristPos = h.GetWristPosition();
                    stream.Serialize(ref wristPos);

                    for (int i = 0; i < h.fingers.Length; ++i)
                    {
                        for (int j = 0; j < h.fingers[i].bones.Length; ++j)
                        {
                            fingBoneRot[i,j] = h.fingers[i].GetBoneRotation(j);
                            stream.Serialize(ref fingBoneRot[i, j]);
                        }
                    }
                }

                Debug.LogWarning("sending next leap photon info at " + System.DateTime.Now);
            }

		}
        else 
		{
            // The reader takes one hand's fields in the writer's order, but keeps them only in
            // locals.
            stream.Serialize(ref bIsLeft);
            stream.Serialize(ref palmRot);
            stream.Serialize(ref wristPos);

			for (int i = 0; i < 5; ++i)
			{
				for (int j = 0; j < 4; ++j)
				{
                    stream.Serialize(ref fingBoneRot[i, j]);
				}
			}

            Debug.LogWarning("received next leap photon info at " + System.DateTime.Now);
        }
	}

	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
        // Both writing and reading wait until handy is found, so a remote copy reads only after
        // its own client has located a HandController.
        if (handy != null)
        {
		    SerializeOurLeapData(stream, info);
        }
	}

    /// <summary>
    /// An alternative format that sends the whole Leap frame as a byte array. The receiving side
    /// rebuilds a Frame and only logs when it is valid.
    /// </summary>
    public void OnOldPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (handy != null)
        {
            if (stream.isWriting)
            {
                bool bValidFrame = false;
                //check for valid data first, if we don't have any we stop sending
                Leap.Frame f = handy.GetFrame();
                if (f != null && f.IsValid)
                {
                    foreach (Leap.Hand h in f.Hands)
                    {
                        if (!PelriRa.Bones.HandUtil.AllowHand(h))
                        {
                            continue;
                        }

                        bValidFrame = true;
                    }

                }

                if (bValidFrame)
                {

                    byte[] byteArray = f.Serialize;
                    stream.SendNext(byteArray);

                    Debug.LogWarning("sending next leap photon info at " + System.DateTime.Now);
                }

            }
            else
            {
                byte[] byteArray = (byte[])stream.ReceiveNext();
                Leap.Frame received = new Leap.Frame();
                received.Deserialize(byteArray);

                if (received.IsValid)
                {
                    Debug.LogWarning("received leap photon info at " + System.DateTime.Now);
                }
            }

        }        
    }

	void OnPhotonInstantiate(PhotonMessageInfo phinfo)
	{
		if (phinfo != null)
		{
			// The default name is the sender's name plus "-leaper". A first instantiation-data
			// entry, when present, replaces it and must be a string.
			gameObject.name = phinfo.sender.name + "-leaper";
			object[] objs = gameObject.GetPhotonView().instantiationData;
			if (objs != null && objs.Length > 0)
			{
				gameObject.name = (string)objs[0];
			}

			// The side is left when the lowercased name contains "-left".
			IsLeft = gameObject.name.ToLower().Contains("-left");
		}
	}
}
