/*
 * Sends a help request by fetching the application's current state, described with the user's
 * text, and posting it to the API together with the user's email address.
 */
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
    public class HelpService : IHelpService
    {
        private readonly IApplicationStateProvider _appContext;
        private readonly IChartBuilderAPI _api;

        public HelpService(IApplicationStateProvider appContext,  IChartBuilderAPI api)
        {
            _appContext = appContext;
            _api = api;
        }

        public async Task<LogicResultBase> SendRequestAsync(HelpRequest request)
        {
            var result = new LogicResultBase();
            var contextResult = await _appContext.FetchAsync(request.DescriptionText);
            string description = contextResult.AsContextString(true).Replace("\n", "\r\n");

            ApiResultDTO dto = await _api.SendHelpAsync(request.EmailAddress, description);
            // Any result type other than Authenticated fails the result with the API's message;
            // otherwise the returned result is left unfailed.
            if (dto.Type != ApiResultType.Authenticated)
            {
                result.Fail(dto.Message);
            }

            return result;
        }
    }
}
