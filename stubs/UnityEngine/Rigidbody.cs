// Stand-in for the Unity engine: Rigidbody and Rigidbody2D. Nothing is simulated; velocities are kept.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		private Vector3 m_Velocity;
		private Vector3 m_AngularVelocity;

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public Vector3 angularVelocity
		{
			get { return m_AngularVelocity; }
			set { m_AngularVelocity = value; }
		}
	}

	public class Rigidbody2D : Component
	{
		private Vector2 m_Velocity;
		private float m_AngularVelocity;

		public Vector2 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public float angularVelocity
		{
			get { return m_AngularVelocity; }
			set { m_AngularVelocity = value; }
		}
	}
}
