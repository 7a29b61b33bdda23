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
    public interface ITransposerService
    {
        Dictionary<Key, List<Capo>> GetCapoTable();
        Key GetValidKey(string key);
    }
}
