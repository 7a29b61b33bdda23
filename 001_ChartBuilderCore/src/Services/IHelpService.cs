using System;
using System.Threading.Tasks;
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;

namespace ChartBuilder.Core.Services
{
    public interface IHelpService
    {
        Task<LogicResultBase> SendRequestAsync(HelpRequest request);
    }
}
