namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// Implemented by objects that can be cloned and copied from another instance
	/// </summary>
	public interface ICopyable<T>
	{
		/// <summary>
		/// Creates a copy of this object
		/// </summary>
		T Clone();

		/// <summary>
		/// Copies the values of another instance into this object
		/// </summary>
		void CopyFrom(T other);
	}

	/// <summary>
	/// Copyable object that also carries metadata
	/// </summary>
	public interface ICopyableWithMetadata<T> : ICopyable<T>
	{
		/// <summary>
		/// Creates a duplicate of this object
		/// </summary>
		T Duplicate();

		/// <summary>
		/// Copies the values of another instance into this object
		/// </summary>
		/// <param name="other">The instance to copy from</param>
		/// <param name="includeMetadata">Whether the metadata is copied too</param>
		void CopyFrom(T other, bool includeMetadata);
	}
}
