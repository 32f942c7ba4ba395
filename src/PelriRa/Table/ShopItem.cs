/*
 * Reacts to a hand touching a shop item. A new contact from a collider under a RigidHand toggles a
 * stopwatch and, outside scenes whose name contains "selection", asks the parent ShopScroller to
 * change the phone background for this object's name. The rigidbody is made kinematic, so physics
 * does not move the item but it still gets collision events. A countdown shared with
 * OnCollisionStay and FixedUpdate makes a lasting touch count once.
 */
using UnityEngine;
using System.Diagnostics;

namespace PelriRa.Table
{
    public class ShopItem : MonoBehaviour
    {
        public Menu menu;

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


        public void OnCollisionEnter(Collision pCollision)
        {
            if (vCollisionWait > 0)
                return;

            if (!IsHandCollider(pCollision.collider))
                return;

            // Skip on the title selection screen.
            if (!Application.loadedLevelName.ToLower().Contains("selection") ) {
                // The direct parent must hold a ShopScroller, and this object's name must be
                // exactly facebook, contacts or twitter for the background to change.
                transform.parent.GetComponent<ShopScroller>().PhoneBackgroundSetter(name);
            }
            // Proceed as usual.
            vCollisionWait = CollisionWaitFrames;

            if (vSpinWatch.IsRunning)
                vSpinWatch.Stop();
            else
                vSpinWatch.Start();
        }

        public void OnCollisionStay(Collision pCollision)
        {
            if (!IsHandCollider(pCollision.collider))
                return;

            vCollisionWait = CollisionWaitFrames;
        }

        public void FixedUpdate()
        {
            // The countdown has no floor; any value at or below zero lets OnCollisionEnter act.
            vCollisionWait--;
        }

        public void Update()
        {
            if (!vSpinWatch.IsRunning)
                return;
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
