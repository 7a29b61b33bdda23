/*
 * Reads and writes chart customizations in two repository scopes: a per-user copy and an
 * application-wide default. The user read falls back to the default when nothing is stored for the
 * user, and the default read builds one from the device and saves it when none exists yet.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Services
{
    public class ChartCustomizationsService : IChartCustomizationsService
    {
        private readonly IChartCustomizationsRepository _respository;
        private readonly IDevice _device;

        public ChartCustomizationsService(IChartCustomizationsRepository repository, IDevice device)
        {
            _device = device;
            _respository = repository;
        }

        public async Task<ChartCustomizations> GetAsync()
        {
            // Null means no user copy is stored; the fallback does not copy the default into the
            // user scope.
            var customizations = await _respository.GetAsync(ContextType.User);
            if (customizations == null)
            {
                customizations = await GetDefaultAsync();
            }

            return customizations;
        }

        public async Task SaveAsync(ChartCustomizations customizations)
        {
            await _respository.SaveAsync(customizations, ContextType.User);
        }

        public async Task<ChartCustomizations> GetDefaultAsync()
        {
            var customizations = await _respository.GetAsync(ContextType.Application);
            if (customizations == null)
            {
                customizations = ChartCustomizations.Default(_device);
                // Saving here means later calls read the stored default instead of building a new
                // one.
                await _respository.SaveAsync(customizations, ContextType.Application);
            }

            return customizations;
        }

        public async Task SaveDefaultAsync(ChartCustomizations customizations)
        {
            // GetAsync also returns this scope to users who have no saved copy.
            await _respository.SaveAsync(customizations, ContextType.Application);
        }
    }
}
