namespace Evtero.Physics.Dynamics.Contacts
{
	/// <summary>
	///     A contact edge is used to connect bodies and contacts together
	///     in a contact graph where each body is a node and each contact
	///     is an edge. A contact edge belongs to a doubly linked list
	///     maintained in each attached body. Each contact has two contact
	///     nodes, one for each attached body.
	/// </summary>
	public class ContactEdge
	{
		/// <summary>
		///     Provides quick access to the other body attached.
		/// </summary>
		public Body Other;

		/// <summary>
		///     the actual contact
		/// </summary>
		public Contact Contact;

		/// <summary>
		///     the previous contact edge in the body's contact list
		/// </summary>
		public ContactEdge Prev;

		/// <summary>
		///     the next contact edge in the body's contact list
		/// </summary>
		public ContactEdge Next;
	}
}
