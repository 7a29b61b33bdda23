using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface IUserNotificationFlagRepository : IRepository<UserNotificationFlag>
    {
    }
}
