// Stand-in for the Unity engine: Rigidbody2D, a plain 2D body. Each frame gravity, forces and
// damping change its velocity, which moves the transform (or a pending MovePosition places it).
// Angular velocity is kept and damped but does not turn the transform.
namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }
    public enum CollisionDetectionMode2D { Discrete, Continuous }

    public class Rigidbody2D : Component
    {
        public float mass = 1f;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public float gravityScale = 1f;
        public Vector2 linearVelocity;
        public float angularVelocity;
        public CollisionDetectionMode2D collisionDetectionMode;
        private Vector2 force;
        private Vector2? target;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 position) => target = position;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) linearVelocity += force * (1f / mass);
            else this.force += force;
        }

        internal override void OnEngineTick()
        {
            float dt = Time.deltaTime;
            linearVelocity += (new Vector2(0f, -9.81f) * gravityScale + force * (1f / mass)) * dt;
            linearVelocity *= 1f / (1f + dt * linearDamping);
            angularVelocity *= 1f / (1f + dt * angularDamping);
            force = Vector2.zero;
            position = target ?? position + linearVelocity * dt;
            target = null;
        }
    }
}
