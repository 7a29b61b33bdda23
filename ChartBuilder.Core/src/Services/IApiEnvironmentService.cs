/*
 * Reports whether the API environment is production and its base address; ChangeEnvironment takes
 * the new choice, and EnvironmentChanged lets callers listen.
 */
using System;

namespace ChartBuilder.Core.Services
{
    public interface IApiEnvironmentService
    {
        bool IsProduction { get; }
        string BaseAddress { get; }
        void ChangeEnvironment(bool isProduction);
        event Action EnvironmentChanged;
    }
}
