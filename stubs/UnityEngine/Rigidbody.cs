// Stand-in for the Unity engine: Rigidbody (3D), a plain body whose velocity, changed by gravity
// and forces, moves the transform each frame.
namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public Vector3 linearVelocity;
        private Vector3 force;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Impulse) linearVelocity += force * (1f / mass);
            else this.force += force;
        }

        internal override void OnEngineTick()
        {
            float dt = Time.deltaTime;
            linearVelocity += ((useGravity ? new Vector3(0f, -9.81f, 0f) : Vector3.zero) + force * (1f / mass)) * dt;
            force = Vector3.zero;
            transform.position += linearVelocity * dt;
        }
    }
}
