using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.Core.ViewModel
{
    /// <summary>
    /// Common base type for all the view models in the ChartBuilder application
    /// </summary>
    public abstract class ChartBuilderViewModelBase : ViewModelBase
    {
       /// <summary>
        /// The role for the current account
        /// </summary>
        public UserRole UserRole => AccountProvider.CurrentAccount?.UserRole ?? UserRole.None;

        /// <summary>
        /// Flag indicating whether the current user can manage subscriptions
        /// </summary>
        public bool CanManageSubscriptions => UserRole == UserRole.OrganizationAdmin;

        /// <summary>
        /// Flag indicating whether the current user can update setlists
        /// </summary>
        public bool CanUpdateSetlists => (UserRole & (UserRole.OrganizationAdmin | UserRole.TeamLeader)) > 0;

        /// <summary>
        /// Flag indicating whether the current user can update arrangements
        /// </summary>
        public bool CanUpdateArrangements => (UserRole & (UserRole.OrganizationAdmin | UserRole.TeamLeader)) > 0;

        /// <summary>
        /// The device we're rendering to
        /// </summary>
        public IDevice Device => SimpleIoc.Default.GetInstance<IDevice>();

        /// <summary>
        /// The current account
        /// </summary>
        public Domain.Account CurrentAccount => AccountProvider.CurrentAccount;

        /// <summary>
        /// The active account provider service
        /// </summary>
        protected IAccountProvider AccountProvider => SimpleIoc.Default.GetInstance<IAccountProvider>();
    }
}
