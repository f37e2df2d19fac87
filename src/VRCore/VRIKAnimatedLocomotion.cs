using RootMotion.FinalIK;
using UnityEngine;

namespace _fenneTo.VRCore
{
    /// <summary>
    /// Walks an animated VRIK body after its head: the further the head target is from the body
    /// root (plus rootOffset) on the ground plane, the faster the animator plays and the longer
    /// the step the root takes towards it each second. It steps in Update, so the IK solves the
    /// moved body in LateUpdate.
    /// </summary>
    public class VRIKAnimatedLocomotion : MonoBehaviour
    {
        public Vector3 rootOffset;
        public AnimationCurve animatorSpeedByDistance;
        public AnimationCurve stepLengthByDistance;

        private Animator _animator;
        private VRIK _vrik;

        void Start()
        {
            _animator = GetComponent<Animator>();
            _vrik = GetComponent<VRIK>();
        }

        void Update()
        {
            if (_vrik == null || _vrik.solver.spine.headTarget == null)
            {
                return;
            }
            Vector3 root = transform.position + transform.rotation * rootOffset;
            Vector3 head = _vrik.solver.spine.headTarget.position;
            head.y = root.y;
            float distance = Vector3.Distance(root, head);
            if (_animator != null)
            {
                _animator.speed = animatorSpeedByDistance.Evaluate(distance);
            }
            transform.position += Vector3.MoveTowards(root, head, stepLengthByDistance.Evaluate(distance) * Time.deltaTime) - root;
        }
    }
}
