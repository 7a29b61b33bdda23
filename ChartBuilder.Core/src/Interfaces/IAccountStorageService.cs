using System.Threading.Tasks;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Interfaces
{
    public interface IAccountStorageService
    {
        /// <summary>
        /// Save an account tokenKey combo. EnsuresOnlyOne Active at ALL times (and removes inactive accounts)
        /// </summary>
        Task SaveAsync(Account account);

        /// <summary>
        /// Check if currently authenticated.
        /// </summary>
        Task<bool> ExistsAsync(string accountID);

        /// <summary>
        /// Delete the account and tokenKeys
        /// </summary>
        Task DeleteAsync(string accountID);

        Task<Account> GetAsync(string accountID, string deviceID);

        Task<string> GetDeviceIdentifierAsync();
    }
}
