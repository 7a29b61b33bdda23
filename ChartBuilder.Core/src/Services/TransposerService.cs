/*
 * Builds and caches a lookup from musical keys to their capo entries using reference data, and
 * maps a key name to a supported Key. GetCapoTable fills the cache on first use. GetValidKey
 * checks names against that table before returning the matching Key from the reference key list.
 */
using Chordinator.Core;

using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Utility;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartBuilder.Core.Services
{
    public class TransposerService : ITransposerService
    {
        private readonly IReferenceDataService _referenceDataService;

        /// <summary>
        /// Filled lazily by GetCapoTable; a null or empty table makes the next call rebuild it.
        /// </summary>
        private Dictionary<Key, List<Capo>> _capoTable;

        /// <summary>
        /// Treats capos as equal when OriginalKey matches exactly, case included, so Distinct keeps
        /// one capo per original key.
        /// </summary>
        private class OriginalKeyComparer : IEqualityComparer<Capo>
        {
            public bool Equals(Capo x, Capo y)
            {
                return x != null && y != null && x.OriginalKey == y.OriginalKey;
            }

            public int GetHashCode(Capo capo)
            {
                return capo.OriginalKey.GetHashCode();
            }
        }

        private readonly IEqualityComparer<Capo> _originalKeyComparer = new OriginalKeyComparer();

        public TransposerService(IReferenceDataService referenceDataService)
        {
            _referenceDataService = referenceDataService;
        }

        public Dictionary<Key, List<Capo>> GetCapoTable()
        {
            if (_capoTable != null && _capoTable.Any())
            {
                return _capoTable;
            }

            CapoListResult capoListResult = _referenceDataService.GetCapoList();
            KeyListResult keysResult = _referenceDataService.GetKeys();

            try
            {
                // Keeps capos whose OriginalKey names a known key, ignoring case, and takes one
                // capo per original key. Each matching Key is then mapped to every capo with that
                // exact OriginalKey. If two original keys differ only in case, both map to the
                // same Key and ToDictionary throws; the catch then leaves the table as it was.
                _capoTable = capoListResult.Payload.Where(c => keysResult.Payload.Any(x => x.Name.ToUpperInvariant() == c.OriginalKey.ToUpperInvariant())).Distinct(_originalKeyComparer)
                    .ToDictionary(kvp => keysResult.Payload.First(x => x.Name.ToUpperInvariant() == kvp.OriginalKey.ToUpperInvariant()), kvp => capoListResult.Payload.Where(arg => arg.OriginalKey == kvp.OriginalKey).ToList());
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "Error getting capo and key list");
            }

            return _capoTable;
        }

        public Key GetValidKey(string key)
        {
            // Check if it's a 'valid' key - if not, drop the major/minor so user doesnt experience
            // staring at a blank page or exception
            var results = GetCapoTable().Keys.Any(k => k.Name.ToUpperInvariant() == key.ToUpperInvariant());

            if (!results)
            {
                App.Logger().Warn("Transposer doesn't cater for key " + key + ". Reverting to Natural");
                // Falls back to the first character, the natural note, so a name missing from the
                // table such as F#m becomes F. The lookup below throws if even that letter is not
                // a key name.
                key = key.Substring(0, 1);
            }

            return _referenceDataService.GetKeys().Payload.First(x => x.Name.ToUpperInvariant() == key.ToUpperInvariant());
        }
    }
}
