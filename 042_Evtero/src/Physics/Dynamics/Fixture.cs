using Evtero.Physics.Collision;
using Evtero.Physics.Collision.Shapes;
using Evtero.Physics.Common;
using Evtero.Physics.Dynamics.Contacts;

namespace Evtero.Physics.Dynamics
{
	/// <summary>
	/// Collision filtering: a fixture collides with another when each one's category is in the
	/// other's mask, unless they share a group index, which then decides alone (positive always,
	/// negative never).
	/// </summary>
	public struct Filter
	{
		public ushort CategoryBits;
		public ushort MaskBits;
		public short GroupIndex;

		public static readonly Filter Default = new Filter { CategoryBits = 0x0001, MaskBits = 0xFFFF, GroupIndex = 0 };
	}

	/// <summary> Everything needed to create a fixture; start from Default. The shape is cloned. </summary>
	public struct FixtureDef
	{
		public Shape Shape;
		public float Friction;
		public float Restitution;
		public float Density;
		public bool IsSensor;
		public Filter Filter;
		/// <summary> The fixture's name in scene data. </summary>
		public string Id;
		public object UserData;

		public static readonly FixtureDef Default = new FixtureDef
		{
			Shape = null,
			Friction = 0.2f,
			Restitution = 0.0f,
			Density = 0.0f,
			IsSensor = false,
			Filter = Filter.Default
		};
	}

	/// <summary> One child of a fixture's shape in the broad phase. </summary>
	public class FixtureProxy
	{
		public AABB Aabb;
		public Fixture Fixture;
		public int ChildIndex;
		public int ProxyId;
	}

	/// <summary>
	/// Attaches a shape to a body with its material and filter. Created by Body.CreateFixture.
	/// </summary>
	public class Fixture
	{
		internal Fixture m_next;
		internal Body m_body;
		internal Shape m_shape;
		internal float m_density;
		internal float m_friction;
		internal float m_restitution;
		internal bool m_isSensor;
		internal Filter m_filter;
		internal FixtureProxy[] m_proxies;
		internal int m_proxyCount;

		public string Id;
		public object UserData;

		internal void Create(Body body, ref FixtureDef def)
		{
			Id = def.Id;
			UserData = def.UserData;
			m_friction = def.Friction;
			m_restitution = def.Restitution;
			m_body = body;
			m_next = null;
			m_filter = def.Filter;
			m_isSensor = def.IsSensor;
			m_shape = def.Shape.Clone();
			m_density = def.Density;

			int childCount = m_shape.GetChildCount();
			m_proxies = new FixtureProxy[childCount];
			for (int i = 0; i < childCount; ++i)
			{
				m_proxies[i] = new FixtureProxy { Fixture = null, ProxyId = DynamicTree.NullNode };
			}
			m_proxyCount = 0;
		}

		public ShapeType GetShapeType() { return m_shape.Type; }

		public Shape GetShape() { return m_shape; }

		public Body GetBody() { return m_body; }

		public Fixture GetNext() { return m_next; }

		public bool IsSensor() { return m_isSensor; }

		public void SetSensor(bool sensor)
		{
			if (sensor != m_isSensor)
			{
				m_body.SetAwake(true);
				m_isSensor = sensor;
			}
		}

		public Filter GetFilterData() { return m_filter; }

		/// <summary> Changes the filter; the fixture's contacts are filtered again on the next step. </summary>
		public void SetFilterData(ref Filter filter)
		{
			m_filter = filter;
			Refilter();
		}

		public float GetDensity() { return m_density; }

		/// <summary> The body's mass is not recomputed until Body.ResetMassData. </summary>
		public void SetDensity(float density) { m_density = density; }

		public float GetFriction() { return m_friction; }

		public void SetFriction(float friction) { m_friction = friction; }

		public float GetRestitution() { return m_restitution; }

		public void SetRestitution(float restitution) { m_restitution = restitution; }

		public void GetMassData(out MassData massData) { m_shape.ComputeMass(out massData, m_density); }

		public void GetAABB(int childIndex, out AABB aabb) { aabb = m_proxies[childIndex].Aabb; }

		internal void Refilter()
		{
			if (m_body == null)
			{
				return;
			}
			for (ContactEdge edge = m_body.GetContactList(); edge != null; edge = edge.Next)
			{
				Contact contact = edge.Contact;
				if (contact.m_fixtureA == this || contact.m_fixtureB == this)
				{
					contact.FlagForFiltering();
				}
			}
			World world = m_body.GetWorld();
			if (world == null)
			{
				return;
			}
			for (int i = 0; i < m_proxyCount; ++i)
			{
				world.m_contactManager.m_broadPhase.TouchProxy(m_proxies[i].ProxyId);
			}
		}

		internal void CreateProxies(BroadPhase broadPhase, ref Transform2D xf)
		{
			m_proxyCount = m_shape.GetChildCount();
			for (int i = 0; i < m_proxyCount; ++i)
			{
				FixtureProxy proxy = m_proxies[i];
				m_shape.ComputeAABB(out proxy.Aabb, ref xf, i);
				proxy.ProxyId = broadPhase.CreateProxy(ref proxy.Aabb, proxy);
				proxy.Fixture = this;
				proxy.ChildIndex = i;
			}
		}

		internal void DestroyProxies(BroadPhase broadPhase)
		{
			for (int i = 0; i < m_proxyCount; ++i)
			{
				FixtureProxy proxy = m_proxies[i];
				broadPhase.DestroyProxy(proxy.ProxyId);
				proxy.ProxyId = DynamicTree.NullNode;
			}
			m_proxyCount = 0;
		}

		/// <summary> Moves each proxy to cover the shape at both ends of the step. </summary>
		internal void Synchronize(BroadPhase broadPhase, ref Transform2D transform1, ref Transform2D transform2)
		{
			for (int i = 0; i < m_proxyCount; ++i)
			{
				FixtureProxy proxy = m_proxies[i];
				m_shape.ComputeAABB(out AABB aabb1, ref transform1, proxy.ChildIndex);
				m_shape.ComputeAABB(out AABB aabb2, ref transform2, proxy.ChildIndex);
				proxy.Aabb.Combine(ref aabb1, ref aabb2);
				Vector2D displacement = transform2.P - transform1.P;
				broadPhase.MoveProxy(proxy.ProxyId, ref proxy.Aabb, displacement);
			}
		}
	}
}
