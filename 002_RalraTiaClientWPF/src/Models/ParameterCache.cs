/*
 * Holds an in-memory list of parameter records read from table storage. GetParameters loads every
 * record page by page on first use, and again after a successful upsert marks the list stale.
 * DeleteParameter removes a record from the table and from the list without reloading. The table
 * client is built once from the config's endpoint and token credential.
 */
using Azure;
using RalraTia.Core;
using RalraTia.Logging;
using RalraTia.Model.Entities.Account;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace RalraTia.Client.WPF.Models
{
    public static class ParameterCache
    {
        private static OptParamTable parameterTable = new OptParamTable(Config.Current.UserTableEndpoint, Config.Current.TokenCredential as Azure.Core.TokenCredential);
        private static bool params_loaded = false;
        private static List<OptParamRecord> Parameters = new List<OptParamRecord>();

        private static ILogger? logger;
        public static ILogger Logger
        {
            get
            {
                if(logger == null)
                {
                    logger = MyLoggerFactory.CreateLogger("ParameterCache");
                }
                    return logger;
            }
            set
            {
                if(value != logger)
                {
                    logger = value;
                }
            }
        }

        public static IEnumerable<OptParamRecord> GetParameters()
        {
            if (params_loaded == false)
            {
                Parameters.Clear();
                // The filter keeps only records whose PartitionKey is not empty.
                Pageable<OptParamRecord> query = parameterTable.Query(t => t.PartitionKey != string.Empty);

                foreach (var page in query.AsPages())
                {
                    Parameters.AddRange(page.Values);
                }
                params_loaded = true;
            }
            // Returns the cached list itself, not a copy, so a later reload or delete changes what
            // the caller sees.
            return Parameters.AsEnumerable();
        }

        public static void UpsertRecord(OptParamRecord param)
        {
            if (parameterTable.Upsert(param))
            {
                // Marks the cache stale instead of editing it, so the next GetParameters reloads
                // from the table.
                params_loaded = false;
            }
            else
            {
                Logger.LogError("Failed to add new parameter {0}", param.Name);
            }
        }

        public static void DeleteParameter(OptParamRecord? param)
        {
            if(param == null)
            {
                return;
            }

            if (parameterTable.Delete(param.RowKey))
            {
                // List.Remove matches with the record's Equals; if nothing matches, the entry
                // stays until the next reload.
                Parameters.Remove(param);
            }
            else
            {
                Logger.LogError("Failed to delete parameter {0}", param.Name);
            }
        }
    }
}
