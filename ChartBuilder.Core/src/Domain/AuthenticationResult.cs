using ChartBuilder.Core.Enum;
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    /// <summary>
    /// The result of an authentication request from the server
    /// </summary>
    public class AuthenticationResult
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationResult"/> class.
        /// </summary>
        /// <param name="type">Indicates the result type: Successful authentication, authentication failed, validation, requires onboarding</param>
        /// <param name="account">The account for successful authentication</param>
        /// <param name="message">The message to display to the user if authenticated</param>
        /// <param name="organizations">The list of organizations for requested onboarding</param>
        /// <param name="requiredSubscription">Which subscription if any is required for access</param>
        public AuthenticationResult(AuthenticationResultType type, Account account, string message, List<Domain.Organization> organizations = null, ChartBuilderSubscriptionType requiredSubscription = ChartBuilderSubscriptionType.None)
        {
            Type = type;
            Account = account;
            Message = message;
            Organizations = organizations;
            RequiredSubscription = requiredSubscription;
        }

        /// <summary>
        /// Indicates if the authentication was successful
        /// </summary>
        public bool IsAuthenticated => Type == AuthenticationResultType.Authenticated;

        /// <summary>
        /// Indicates the result of the authentication attempt
        /// </summary>
        public AuthenticationResultType Type { get; }

        public ChartBuilderSubscriptionType RequiredSubscription { get; }

        public Account Account { get; }

        public List<Organization> Organizations { get; }

        public string Message { get; }
    }
}
