/*
 * Base for the SQLite repositories. It resolves the local storage folder once at construction and
 * maps a ContextType to a per-user, per-organization, per-account or application-wide database
 * file in that folder. It also wraps database work in a Polly policy that retries only on
 * SQLiteException.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using SQLite;
using System;
using System.IO;
using System.Threading.Tasks;
using PolicyBuilder = Polly.PolicyBuilder;
using Polly;

namespace ChartBuilder.Core.Data
{
    public abstract class RepositoryBase
    {
        public static int BusyTimeout => 1500;

        protected readonly IAccountProvider _accountProvider;

        protected readonly string _folder;

        protected RepositoryBase(IAccountProvider accountProvider)
        {
            // Resolved from the SimpleIoc container, so IEnvironmentService must be registered
            // before any repository is created.
            var environmentService = SimpleIoc.Default.GetInstance<IEnvironmentService>();

            _accountProvider = accountProvider;
            _folder = environmentService.GetLocalFolderPath();
        }

        public string GetUserDbPath(ContextType context)
        {
            var contextName = BuildContextString(context);
            return Path.Combine(_folder, $"data-{contextName}.db");
        }

        protected static Task<T> AttemptAndRetry<T>(Func<Task<T>> action, int numRetries = 3)
        {
            // Waits 2^attempt seconds: with the default of three retries the delays are 2, 4 and 8
            // seconds, for up to four runs in all. After the last run the final SQLiteException is
            // thrown, and other exceptions pass straight through.
            TimeSpan pollyRetryAttempt(int attemptNumber) => TimeSpan.FromSeconds(Math.Pow(2, attemptNumber));

            return Policy.Handle<SQLiteException>().WaitAndRetryAsync(numRetries, pollyRetryAttempt)
                .ExecuteAsync(action);
        }

        protected static Task AttemptAndRetry(Func<Task> action, int numRetries = 3)
        {
            TimeSpan pollyRetryAttempt(int attemptNumber) => TimeSpan.FromSeconds(Math.Pow(2, attemptNumber));

            return Policy.Handle<SQLiteException>().WaitAndRetryAsync(numRetries, pollyRetryAttempt)
                .ExecuteAsync(action);
        }

        private string BuildContextString(ContextType context)
        {
            // The enum name forms the file name, so User with UserID 42 gives data-User-42.db.
            // Organization and Account read the selected organization's ID, and any unlisted value
            // throws NotImplementedException.
            switch (context)
            {
                case ContextType.User:
                    return $"{context}-{_accountProvider.CurrentAccount.UserID}";
                case ContextType.Organization:
                    return $"{context}-{_accountProvider.CurrentAccount.SelectedOrganization.ID}";
                case ContextType.Account:
                    return $"{context}-{_accountProvider.CurrentAccount.UserID}-{_accountProvider.CurrentAccount.SelectedOrganization.ID}";
                case ContextType.Application:
                    return $"{context}";
                default:
                    throw new NotImplementedException($"{context} ContextType was not expected.");
            }
        }
    }
}
