using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface IAccountSettingsRepository : ISingleValueRepository<AccountSettings>
    {
    }
}
