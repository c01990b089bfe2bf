namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    using Newtonsoft.Json;

    /// <summary>
    /// An implementation of the IStrataSyncUser interface providing basic
    /// user information for the account associated with the current session.
    /// </summary>
    /// <seealso cref="IStrataSyncUser"/>
    public class User : IStrataSyncUser
    {
        /// <summary>
        /// The numeric ID of the logged-in account
        /// </summary>
        [JsonProperty(PropertyName = "_id")]
        public long Id { get; set; }

        /// <summary>
        /// The technician ID of the account (maps to Operator ID in FiberChek report)
        /// </summary>
        [JsonProperty(PropertyName = "techId")]
        public string TechId { get; set; }

        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }

        /// <summary>
        /// The login name of the account
        /// </summary>
        [JsonProperty(PropertyName = "loginName")]
        public string LoginName { get; set; }

        /// <summary>
        /// The first name of the account holder
        /// </summary>
        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// The last name of the account holder
        /// </summary>
        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }
    }
}
