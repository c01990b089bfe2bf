namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// Interface used to make it easier to support multiple devices (as Datastore is Entity Framework based and
	/// therefore locked at design time until we can port to another datastore.
	/// </summary>
	public interface IUserInfoStore
	{
		/// <summary>
		/// Find the user info in the database
		/// </summary>
		/// <returns></returns>
		UserInfo GetUserInfo();

		/// <summary>
		/// Adds the user info to the store.
		/// </summary>
		/// <param name="userInfo">The user info.</param>
		void PutUserInfo(UserInfo userInfo);
	}
}
