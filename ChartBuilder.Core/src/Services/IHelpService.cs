using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;

namespace ChartBuilder.Core.Services
{
    public interface IHelpService
    {
        Task<LogicResultBase> SendRequestAsync(HelpRequest request);
    }
}
