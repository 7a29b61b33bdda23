/*
 * Reports how an organization selection went, as an authentication result type plus the
 * subscription it required.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Domain
{
    public class OrganizationSelectionResult
    {
        /// <summary>
        /// Both values are fixed at construction; requiredSubscription is None when the caller
        /// omits it.
        /// </summary>
        public OrganizationSelectionResult(AuthenticationResultType authResultType, ChartBuilderSubscriptionType requiredSubscription = ChartBuilderSubscriptionType.None)
        {
            AuthenticationResultType = authResultType;
            RequiredSubscription = requiredSubscription;
        }

        public AuthenticationResultType AuthenticationResultType { get; private set; }
        public ChartBuilderSubscriptionType RequiredSubscription { get; private set; }
    }
}
