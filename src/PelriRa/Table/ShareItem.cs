/*
 * Lets a hand touch toggle a movie flag. A new contact from a collider whose object, or any
 * ancestor of it, carries a RigidHand toggles a stopwatch and flips the play flag on the assigned
 * MoviePlayer. The rigidbody is made kinematic, so physics does not move the item but it still
 * receives collision events. A countdown is refreshed by every contact frame and lowered on each
 * FixedUpdate, so one continuous touch counts once.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace PelriRa.Table
{
    public class ShareItem : MonoBehaviour
    {
        public MoviePlayer mp;
        public TextAsset[] tas;

        Stopwatch vSpinWatch;
        Rigidbody vRigidbody;
        int vCollisionWait;

        public float SpinMilliseconds = 4000;
        public Vector3 SpinVector = Vector3.up;
        public int CollisionWaitFrames = 10;

        public void Awake()
        {
            vSpinWatch = new Stopwatch();

            vRigidbody = gameObject.GetComponent<Rigidbody>();

            if (vRigidbody == null)
                vRigidbody = gameObject.AddComponent<Rigidbody>();

            vRigidbody.isKinematic = true;

        }

        public void MovieAction()
        {
            Debug.LogWarning("Choosing movie  at " + System.DateTime.Now);
            mp.play = !mp.play;
            Debug.LogWarning("Chose movie " + mp.source.name + " at " + System.DateTime.Now);
        }

        public void OnCollisionEnter(Collision pCollision)
        {
            // Re-entries are ignored until the hand has been away for CollisionWaitFrames physics
            // steps; OnCollisionStay keeps resetting the countdown for as long as contact lasts.
            if (vCollisionWait > 0)
                return;

            if (!IsHandCollider(pCollision.collider))
                return;

            vCollisionWait = CollisionWaitFrames;

            if (vSpinWatch.IsRunning)
                vSpinWatch.Stop();
            else
                vSpinWatch.Start();

            MovieAction();

        }

        public void OnCollisionStay(Collision pCollision)
        {
            if (!IsHandCollider(pCollision.collider))
                return;

            vCollisionWait = CollisionWaitFrames;
        }

        public void FixedUpdate()
        {
            // The countdown drops every physics step with no floor, and any value at or below zero
            // lets the next touch through.
            vCollisionWait--;
        }

        public void Update()
        {
            if (!vSpinWatch.IsRunning)
                return;

            float vProgress = vSpinWatch.ElapsedMilliseconds / SpinMilliseconds * 360;
        }

        static bool IsHandCollider(Collider pCollider)
        {
            GameObject vRoot = pCollider.gameObject;

            while (vRoot != null)
            {
                if (vRoot.GetComponent<RigidHand>())
                    return true;

                Transform t = vRoot.transform.parent;
                vRoot = (t == null) ? (null) : (t.gameObject);
            }

            return false;
        }
    }
}
