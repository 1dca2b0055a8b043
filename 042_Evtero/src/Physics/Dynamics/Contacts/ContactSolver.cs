/*
 * Holds per-step solver state; Cleanup hands its two constraint arrays back to the allocator that
 * supplied the solver.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Contacts
{
	internal partial class ContactSolver
	{
		internal TimeStep m_step;

		internal Position[] m_positions;
		internal Velocity[] m_velocities;
		private Allocator m_allocator;
		public ContactPositionConstraint[] m_positionConstraints;
		public ContactVelocityConstraint[] m_velocityConstraints;

		public Contact[] m_contacts;
		public int m_count;

		public void Cleanup()
		{
			if (m_allocator != null)
			{
				m_allocator.ContactPositionConstraintArrays.ReleaseArray(m_positionConstraints);
				m_allocator.ContactVelocityConstraintArrays.ReleaseArray(m_velocityConstraints);
				// Nulling the allocator makes repeated Cleanup calls skip releasing the same
				// arrays again.
				m_allocator = null;
			}
		}
	}
}
