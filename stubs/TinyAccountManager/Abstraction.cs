// Stand-in for TinyAccountManager's abstractions: the account record and the account store interface that the code names.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TinyAccountManager.Abstraction
{
    public class Account
    {
        public string ServiceId { get; set; }
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public interface IAccountManager
    {
        Task<bool> Exists(string serviceId);
        Task<Account> Get(string serviceId);
        Task Save(Account account);
        Task Remove(string serviceId);
    }
}
