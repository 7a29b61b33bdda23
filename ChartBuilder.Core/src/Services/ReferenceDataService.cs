/*
 * Serves the app's reference lists (musical keys, capo positions, languages, time signatures and
 * chart sections) from a cache, and fills each missing entry from a bundled JSON file. InitAsync
 * is the only path that reaches the API: when the device is connected it replaces the key and capo
 * cache entries with server data, and the getters read whatever it left behind. Every cache entry
 * written here expires after one day. Sections depend on the current language, which
 * GetCurrentLanguage resolves from the device culture against the five supported codes, so section
 * lists are cached and loaded per language.
 */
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
	public class ReferenceDataService : IReferenceDataService
	{
		private readonly IChartBuilderAPI _api;
		private readonly ICacheService _cache;
		private readonly ILocale _locale;

		/// <summary>
		/// Supported language codes; GetCurrentLanguage matches culture names against them, and
		/// GetLanguageFullName has a case for each of the same five.
		/// </summary>
		private readonly List<string> _languageAbbreviations = new List<string>();

		public ReferenceDataService(IChartBuilderAPI api, ICacheService cacheService, ILocale locale)
		{
			_api = api;
			_cache = cacheService;
			_locale = locale;

			_languageAbbreviations.AddRange(new string[] { "en", "es", "pt", "fr", "ko" });
		}

		/// <summary>
		/// When offline nothing happens here and GetKeys and GetCapoList later fall back to the
		/// bundled files; an API result of any type other than Authenticated leaves the existing
		/// cache entry untouched.
		/// </summary>
		public async Task InitAsync()
		{
			if (App.Connectivity.IsConnected)
			{
				try
				{
					App.Logger().Trace("Fetching Keys from API");
					var keysResult = await _api.GetKeyListAsync();
					if (keysResult.Type == ApiResultType.Authenticated)
					{
						// The DTO field Key becomes the domain Name, the same mapping the offline
						// loader uses, so both sources produce identical lists.
						var keyList = keysResult.Keys.Select(x => new Domain.Key { ID = x.ID, Name = x.Key }).ToList();

						_cache.Set("KeyList", keyList, DateTimeOffset.Now.AddDays(1));
					}

					App.Logger().Trace("Fetching Capo List from API");
					var capoResult = await _api.GetCapoListAsync();
					if (capoResult.Type == ApiResultType.Authenticated)
					{
						var capoList = capoResult.CapoList.Select(x => new Capo { Key = x.Key, Fret = x.Fret, OriginalKey = x.OriginalKey }).ToList();

						_cache.Set("CapoList", capoList, DateTimeOffset.Now.AddDays(1));
					}

				}
				catch (Exception ex)
				{
					// if we have an error then just shove the error into the log and just return normally
					// the follow on call will check the cache first
					App.Logger().Error("Fetching Key & Capo lists from API failed", ex);
				}
			}
		}

		public KeyListResult GetKeys()
		{
			var logic = new KeyListResult();

			// Any failure, including an unreadable offline file, is logged and returned as a
			// failed result instead of being thrown.
			try
			{
				// A missing entry is treated like an empty list so both cases fall through to the
				// offline file below.
				var keyList = _cache.Get<List<Domain.Key>>("KeyList") ?? new List<Domain.Key>();

				// no keys in the cache, grab them from the offline source
				if (keyList.Count == 0)
				{
					keyList = GetOfflineKeys();
					_cache.Set("KeyList", keyList, DateTimeOffset.Now.AddDays(1));
				}

				logic.Payload = keyList;
			}
			catch (Exception ex)
			{
				App.Logger().Error("Getting Key list failed", ex);
				logic.Fail("Getting Key list failed");
			}

			return logic;
		}

		/// <summary>
		/// Returns null both when GetKeys fails and when no key has the given ID; the whole list is
		/// fetched and scanned on every call.
		/// </summary>
		public Domain.Key GetKey(int keyID)
		{
			Domain.Key key = null;

			var keyListLogic = GetKeys();
			if (keyListLogic.IsSuccess)
			{
				key = keyListLogic.Payload.FirstOrDefault(k => k.ID == keyID);
			}

			return key;
		}

		public CapoListResult GetCapoList()
		{
			var logic = new CapoListResult();

			try
			{
				var capoList = _cache.Get<List<Capo>>("CapoList") ?? new List<Capo>();

				// no capos in the cache, grab them from the offline source
				if (capoList.Count == 0)
				{
					capoList = GetOfflineCapoList();
					_cache.Set("CapoList", capoList, DateTimeOffset.Now.AddDays(1));
				}

				logic.Payload = capoList;
			}
			catch (Exception ex)
			{
				App.Logger().Error("Getting Capo list failed", ex);
				logic.Fail("Getting Capo list failed");
			}

			return logic;
		}

		/// <summary>
		/// There is no try/catch here, so an error reading the offline file, or an abbreviation
		/// GetLanguageFullName rejects, reaches the caller.
		/// </summary>
		public LanguageListResult GetLanguages()
		{
			var logic = new LanguageListResult();

			var languageList = GetLanguagesImpl();

			logic.Payload = languageList;

			return logic;
		}

		/// <summary>
		/// Walks from the device culture up its parent chain until a name matches a supported code,
		/// keeping "en" if the chain reaches a culture with an empty name. For example "pt-BR" is
		/// not in the list but its parent "pt" is, so the ID and abbreviation of the "pt" entry in
		/// the language list are returned.
		/// </summary>
		public (int ID, string Abbreviation) GetCurrentLanguage()
		{
			var currentCulture = _locale.GetCurrentCultureInfo();
			var identifier = "en";

			var culture = currentCulture;
			do
			{
				if (_languageAbbreviations.Contains(culture.Name))
				{
					identifier = culture.Name;
					break;
				}

				culture = culture.Parent;
			} while (!string.IsNullOrWhiteSpace(culture.Name));

			// The ID is looked up in the cached language list by the matched code, not taken from
			// the abbreviation list.
			var languages = GetLanguagesImpl().Where(l => l.Abbreviation == identifier);
			if (languages == null)
			{
				return (1, "en");
			}

			return languages.Select(l => (l.ID, l.Abbreviation)).FirstOrDefault();
		}

		public TimeSignatureListResult GetTimeSignatures()
		{
			var logic = new TimeSignatureListResult();

			var timeSignatureList = GetTimeSignaturesImpl();

			logic.Payload = timeSignatureList;

			return logic;
		}

		public SectionListResult GetSections()
		{
			var logic = new SectionListResult();

			var sectionList = GetSectionsImpl();

			logic.Payload = sectionList;

			return logic;
		}

		private List<Language> GetLanguagesImpl()
		{
			// Only a null entry triggers a reload here; an empty cached list is returned as is,
			// unlike keys and capos.
			var languageList = _cache.Get<List<Language>>("LanguageList");

			if (languageList == null)
			{
				languageList = GetOfflineLanguages();
				_cache.Set("LanguageList", languageList, DateTimeOffset.Now.AddDays(1));
			}

			return languageList;
		}

		private List<TimeSignature> GetTimeSignaturesImpl()
		{
			var timeSignatureList = _cache.Get<List<TimeSignature>>("TimeSignatureList");

			if (timeSignatureList == null)
			{
				timeSignatureList = GetOfflineTimeSignatures();
				_cache.Set("TimeSignatureList", timeSignatureList, DateTimeOffset.Now.AddDays(1));
			}

			return timeSignatureList;
		}

		private List<SectionInfo> GetSectionsImpl()
		{
			// Cache key and file name both carry the abbreviation, e.g. "fr" gives entry
			// "SectionInfoList-fr" loaded from "sections-fr.json", so a change of device language
			// switches lists without clearing the cache.
			var language = GetCurrentLanguage();
			var key = "SectionInfoList-" + language.Abbreviation;

			var sectionList = _cache.Get<List<SectionInfo>>(key);

			if (sectionList == null)
			{
				sectionList = GetOfflineSections(language.Abbreviation);
				_cache.Set(key, sectionList, DateTimeOffset.Now.AddDays(1));
			}

			return sectionList;
		}

		#region Offline Methods
		private List<Language> GetOfflineLanguages()
		{
			App.Logger().Trace("Fetching Languages");
			List<Language> retVal = new List<Language>();
			LanguageListResultDTO result = "LanguageList.json".GetStringFromFile().FromJson<LanguageListResultDTO>();

			// Full names come from localized resources rather than the file, and
			// GetLanguageFullName throws for any code outside the five supported ones.
			retVal = result.Languages.Select(d => new Language { ID = d.ID, Abbreviation = d.Abbreviation, FullName = GetLanguageFullName(d.Abbreviation) }).ToList();

			return retVal;
		}

		private List<Key> GetOfflineKeys()
		{
			App.Logger().Trace("Fetching Offline Keys");

			var result = "KeyList.json".GetStringFromFile().FromJson<KeyListResultDTO>();

			var retVal = result.Keys.Select(d => new Key { ID = d.ID, Name = d.Key }).ToList();

			return retVal;
		}

		private List<Capo> GetOfflineCapoList()
		{
			App.Logger().Trace("Fetching Offline Capo List");

			var result = "CapoList.json".GetStringFromFile().FromJson<CapoListResultDTO>();

			var retVal = result.CapoList.Select(d => new Capo { Key = d.Key, Fret = d.Fret, OriginalKey = d.OriginalKey }).ToList();

			return retVal;
		}

		private List<TimeSignature> GetOfflineTimeSignatures()
		{
			App.Logger().Trace("Fetching Time Signatures");

			var result = "TimeSignatureList.json".GetStringFromFile().FromJson<TimeSignatureListResultDTO>();

			var retVal = result.TimeSignatures.Select(d => new TimeSignature { ID = d.ID, Name = d.Name }).ToList();

			return retVal;
		}

		private List<SectionInfo> GetOfflineSections(string languageAbbr)
		{
			App.Logger().Trace("Fetching Offline Section Info");
			// Deserialized straight into domain objects, unlike the other offline loaders, which
			// map from DTOs.
			return $"sections-{languageAbbr}.json".GetStringFromFile().FromJson<List<SectionInfo>>();
		}

		private string GetLanguageFullName(string abbreviation)
		{
			switch (abbreviation)
			{
				case "en":
					return AppResources.EnglishText;
				case "es":
					return AppResources.SpanishText;
				case "pt":
					return AppResources.PortugueseText;
				case "fr":
					return AppResources.FrenchText;
				case "ko":
					return AppResources.KoreanText;
				default:
					App.Logger().Error($"{abbreviation} Language was not expected.");
					throw new NotSupportedException($"{abbreviation} Language was not expected.");
			}
		}
		#endregion
	}
}
