namespace EVTARA.FIT.DotNetCommons.Collections
{
	/// <summary>
	/// interface to access an indexable collection
	/// </summary>
	public interface IReadOnlyIndexer<K, V>
	{
		V this[K index] { get; }
	}
}
