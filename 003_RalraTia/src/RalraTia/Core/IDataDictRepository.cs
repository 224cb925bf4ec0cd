/*
 * Contract for a store of TblDataDictionary rows, tied to an IConfig, that can be refreshed and
 * saved.
 */
using RalraTia.Core.DataDictionary;
using System.Collections.Generic;

namespace RalraTia.Core
{
    public interface IDataDictRepository
    {
        IConfig ConfigManager { get; set; }
        List<TblDataDictionary> DataDictionary { get; }
        bool HasChanges { get; }

        void RefreshData();
        void SaveChanges();
    }
}
