// Stands in for the toolkit's solvers (MixedReality.Toolkit.SpatialManipulation): the handler that runs the
// solvers of its object each frame against the tracked target, and the orbital solver.
using UnityEngine;

namespace MixedReality.Toolkit.SpatialManipulation
{
    public enum TrackedObjectType
    {
        Head
    }

    public enum SolverOrientationType
    {
        FollowBillboard
    }

    /// <summary>Each frame it runs the enabled solvers of its object against the tracked target (the head: the main camera).</summary>
    public class SolverHandler : MonoBehaviour
    {
        [SerializeField]
        private TrackedObjectType trackedTargetType = TrackedObjectType.Head;

        public TrackedObjectType TrackedTargetType { get => trackedTargetType; set => trackedTargetType = value; }

        public Transform TransformTarget => Camera.main != null ? Camera.main.transform : null;

        protected virtual void Update()
        {
            Transform target = TransformTarget;
            if (target == null)
            {
                return;
            }
            foreach (Solver solver in GetComponents<Solver>())
            {
                if (solver.enabled)
                {
                    solver.SolverUpdate(target);
                }
            }
        }
    }

    public abstract class Solver : MonoBehaviour
    {
        public abstract void SolverUpdate(Transform target);
    }

    /// <summary>Keeps its object at <see cref="WorldOffset"/> from the target, turned with the target's yaw, facing away from it.</summary>
    public class Orbital : Solver
    {
        [SerializeField]
        private SolverOrientationType orientationType = SolverOrientationType.FollowBillboard;

        [SerializeField]
        private Vector3 worldOffset = new Vector3(0, 0, 1);

        public SolverOrientationType OrientationType { set => orientationType = value; }
        public Vector3 WorldOffset { set => worldOffset = value; }

        public override void SolverUpdate(Transform target)
        {
            Quaternion yaw = Quaternion.Euler(0, target.rotation.eulerAngles.y, 0);
            Vector3 position = target.position + yaw * worldOffset;
            transform.position = position;
            if (orientationType == SolverOrientationType.FollowBillboard && position != target.position)
            {
                transform.rotation = Quaternion.LookRotation(position - target.position);
            }
        }
    }
}
