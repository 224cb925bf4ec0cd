/*
 * Defines the scenario entity stored in the Scenarios table and a table class that forwards each
 * IAzureTable call to an inner AzureTable. A record's RowKey is its ScenarioID's string form, set
 * when ScenarioID changes. Both constructors pass the record's default partition key. Each record
 * also carries per-stage statuses and alert counts.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using Newtonsoft.Json;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace RalraTia.Model.Entities.Account
{
    public class ScenarioRecord : TableEntityBase
    {
        /// <summary>
        /// ScenarioTable reads this default from a new instance, so it decides the partition the
        /// table is bound to.
        /// </summary>
        public override string PartitionKey { get; set; } = "RalraTia.Model.ScenarioItem";
        private Guid _scenarioID;

        /// <summary>
        /// RowKey follows ScenarioID only through this setter. Assigning Guid.Empty to a fresh
        /// record does not run CalcKey, because the value is unchanged.
        /// </summary>
        public Guid ScenarioID
        {
            get { return _scenarioID; }
            set { if (_scenarioID != value) { _scenarioID = value; CalcKey(); } }
        }

        public Guid ProjectID { get; set; }
        public string Name { get; set; }
        public string ExcelFile { get; set; }
        public string Description { get; set; }
        public DateTime? LastUpload { get; set; }
        public DateTime? LastModifyDate { get; set; }
        public int FileSize { get; set; }
        public string Author { get; set; }

        /// <summary>
        /// Each pipeline stage starts at StatusType.None, so a new record reports no stage as begun
        /// until one is set.
        /// </summary>
        public StatusType FileUploadStatus { get; set; } = StatusType.None;
        public StatusType ValidationStatus { get; set; } = StatusType.None;
        public StatusType LaneGenStatus { get; set; } = StatusType.None;
        public StatusType OptimizerStatus { get; set; } = StatusType.None;
        public StatusType ReportStatus { get; set; } = StatusType.None;
        /// <summary>
        /// Nullable, so a scenario can hold no severity at all, separate from AlertLevel.None.
        /// </summary>
        public AlertLevel? AlertSeverity { get; set; }
        public int AlertCount { get; set; }

        /// <summary>
        /// Newtonsoft's JsonIgnore keeps RecordStatus out of JSON written by that serializer. Left
        /// unset, it is Unmodifed, the zero value.
        /// </summary>
        [JsonIgnore]
        public RecordStatusType RecordStatus { get; set; }

        private void CalcKey()
        {
            RowKey = ScenarioID.ToString();
        }

    }

    public class ScenarioTable : IAzureTable<ScenarioRecord>
    {
        private readonly AzureTable<ScenarioRecord> baseTable;

        public ScenarioTable(string connectionString)
        {
            // The table name "Scenarios" is fixed here. The two constructors differ only in
            // connection details.
            baseTable = new AzureTable<ScenarioRecord>("Scenarios", new ScenarioRecord().PartitionKey, connectionString);
        }

        public ScenarioTable(Uri uri, TokenCredential tokenCredential)
        {
            baseTable = new AzureTable<ScenarioRecord>("Scenarios", new ScenarioRecord().PartitionKey, uri, tokenCredential);
        }

        /// <summary>
        /// Each member below forwards directly to baseTable.
        /// </summary>
        public ScenarioRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<ScenarioRecord> Query(Expression<Func<ScenarioRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null) => baseTable.Query(filter, maxPerPage, select);

        public bool Add(ScenarioRecord record) => baseTable.Add(record);

        public bool Upsert(ScenarioRecord record) => baseTable.Upsert(record);

        public bool Delete(ScenarioRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();

    }
}
