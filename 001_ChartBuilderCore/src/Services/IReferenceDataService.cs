using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    public interface IReferenceDataService
    {
        Task InitAsync();
        KeyListResult GetKeys();
        Domain.Key GetKey(int keyID);
        CapoListResult GetCapoList();
        LanguageListResult GetLanguages();
        (int ID, string Abbreviation) GetCurrentLanguage();
        TimeSignatureListResult GetTimeSignatures();
        SectionListResult GetSections();
    }
}
