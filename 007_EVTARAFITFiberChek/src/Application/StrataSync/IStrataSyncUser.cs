/*
 * Read-only identity of a signed-in user: technician ID, account ID, login name, and first and
 * last name.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncUser
    {
        string TechId { get; }

        string AccountId { get;}

        string LoginName { get; }

        string FirstName { get; }

        string LastName { get; }
    }
}
