using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain.RehearsalMix;
using ChartBuilder.Core.Enum;
using System;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    public interface IRehearsalMixCustomizationsService
    {
        Task<RehearsalMixCustomizations> GetAsync();
        Task SaveAsync(RehearsalMixCustomizations rehearsalMixCustomization);
    }
}
