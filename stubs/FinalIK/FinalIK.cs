// Stand-in for RootMotion Final IK (BipedReferences; FullBodyBipedIK and its solver, effectors, chains, bend constraints and limb
// mappings; FBBIKHeadEffector): the solver holds its settings and solves nothing. As Final IK does when it starts, the hand
// effectors take their bones from the references.
using UnityEngine;

namespace RootMotion
{
    [System.Serializable]
    public class BipedReferences
    {
        public Transform leftHand;
        public Transform rightHand;
    }
}

namespace RootMotion.FinalIK
{
    public class FullBodyBipedIK : MonoBehaviour
    {
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();

        void Start()
        {
            if (solver.leftHandEffector.bone == null) solver.leftHandEffector.bone = references.leftHand;
            if (solver.rightHandEffector.bone == null) solver.rightHandEffector.bone = references.rightHand;
        }
    }

    [System.Serializable]
    public class IKSolverFullBodyBiped
    {
        public float IKPositionWeight = 1f;
        public int iterations = 4;
        public IKEffector leftHandEffector = new IKEffector();
        public IKEffector rightHandEffector = new IKEffector();
        public FBIKChain leftArmChain = new FBIKChain();
        public FBIKChain rightArmChain = new FBIKChain();
        public IKMappingLimb leftArmMapping = new IKMappingLimb();
        public IKMappingLimb rightArmMapping = new IKMappingLimb();
    }

    [System.Serializable]
    public class IKEffector
    {
        public Transform bone;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public float positionWeight;
    }

    [System.Serializable]
    public class FBIKChain
    {
        public IKConstraintBend bendConstraint = new IKConstraintBend();
    }

    [System.Serializable]
    public class IKConstraintBend
    {
        public Vector3 direction;
        public float weight;
    }

    [System.Serializable]
    public class IKMappingLimb
    {
        public float maintainRotationWeight;
    }

    public class FBBIKHeadEffector : MonoBehaviour { }
}
