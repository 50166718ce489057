// Stand-in for Unity's Rigidbody and Animator (UnityEngine): state only; no physics or animation is simulated.
namespace UnityEngine
{
    public enum ForceMode { Acceleration = 5 }

    public partial class Rigidbody : Component
    {
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 angularVelocity { get; set; }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public partial class Animator : Behaviour { }
}
