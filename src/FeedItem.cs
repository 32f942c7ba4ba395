/*
 * Spins this object about SpinVector while it is switched on. Each new touch by a collider under a
 * RigidHand starts or pauses a stopwatch, and Update turns the stopwatch's elapsed time into an
 * angle. The collision callbacks and FixedUpdate share a countdown, so one lasting touch toggles
 * only once.
 */
using UnityEngine;
using System.Diagnostics;

public class FeedItem : MonoBehaviour
{
	Stopwatch			vSpinWatch;
	Rigidbody			vRigidbody;
	int					vCollisionWait;

	public float		SpinMilliseconds = 4000;
	public Vector3		SpinVector = Vector3.up;
	public int			CollisionWaitFrames = 10;

	public void Awake()
	{
		vSpinWatch = new Stopwatch();

		vRigidbody = gameObject.GetComponent<Rigidbody>();

		if (vRigidbody == null)
			vRigidbody = gameObject.AddComponent<Rigidbody>();
	}

	
	public void OnCollisionEnter(Collision pCollision)
	{
		if(vCollisionWait > 0)
			return;

		if(!IsHandCollider(pCollision.collider))
			return;

		vCollisionWait = CollisionWaitFrames;

		if(vSpinWatch.IsRunning)
			vSpinWatch.Stop();
		else
			vSpinWatch.Start();
	}

	public void OnCollisionStay(Collision pCollision)
	{
		if(!IsHandCollider(pCollision.collider))
			return;

		vCollisionWait = CollisionWaitFrames;
	}

	public void FixedUpdate()
	{
		vCollisionWait --;
	}

	public void Update()
	{
		if(!vSpinWatch.IsRunning)
			return;

		// The object makes one turn per SpinMilliseconds of running time: 2000 ms elapsed with the
		// default 4000 gives 180 degrees. Stop keeps the elapsed time, so the spin resumes where
		// it paused.
		float vProgress = vSpinWatch.ElapsedMilliseconds / SpinMilliseconds * 360;

		gameObject.transform.localRotation = Quaternion.AngleAxis(vProgress, SpinVector);
	}

	static bool IsHandCollider(Collider pCollider)
	{
		GameObject vRoot = pCollider.gameObject;

		while(vRoot != null)
		{
			if(vRoot.GetComponent<RigidHand>())
				return true;

			Transform t = vRoot.transform.parent;
			vRoot = (t == null) ? (null) : (t.gameObject);
		}

		return false;
	}
}
