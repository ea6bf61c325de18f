/*
 * Supplies, asynchronously, a UTC offset in whole minutes as an integer.
 */
namespace DorriRen.Domain.Repositories
{
    using System.Threading.Tasks;

    public interface ITimezoneRepository
    {
        Task<int> GetUtcInMinutesAsync();
    }
}
