using System.Threading.Tasks;
using ChartBuilder.Core.LogicResults;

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
