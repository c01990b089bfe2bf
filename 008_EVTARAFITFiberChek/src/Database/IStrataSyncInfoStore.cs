namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// Interface used to make it easier to support multiple devices (as Datastore is Entity Framework based and
	/// therefore locked at design time until we can port to another datastore.
	/// </summary>
	public interface IStrataSyncInfoStore
	{
		/// <summary>
		/// Gets the database object holding all legacy FOCIS strata sync configuration.
		/// </summary>
		/// <returns></returns>
		StrataSyncInfo GetStrataSyncInfo();

		/// <summary>
		/// Adds a strata sync configuration object to the store.
		/// </summary>
		/// <param name="strataSyncInfo">The object to add.</param>
		void PutStrataSyncInfo(StrataSyncInfo strataSyncInfo);
	}
}
