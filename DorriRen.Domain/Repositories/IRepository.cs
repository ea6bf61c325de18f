/*
 * Runs a SQL command asynchronously with an optional timeout, returning an integer.
 */
namespace DorriRen.Domain.Repositories
{
    using System.Threading.Tasks;
    public interface IRepository
    {
        Task<int> ExecuteAsync(string sqlCommand, int? commandTimeout = null);
    }
}
