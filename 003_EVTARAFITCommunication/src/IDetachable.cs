namespace EVTARA.FIT.Communication
{
	public interface IDetachable
	{
		/// <summary>
		/// Detaches from the underlying communication hardware access such as COM ports and
		/// socket connections.
		/// </summary>
		/// <param name="recursive">If true, also detach any underlying dependent
		/// objects that have the same level of access. For example, a
		/// TCP client and its send and receive stream adapters.</param>
		void Detach(bool recursive = true);
	}
}
