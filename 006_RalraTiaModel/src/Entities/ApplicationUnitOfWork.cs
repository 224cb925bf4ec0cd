/*
 * Groups lazily created table accessors for the application-wide record types, such as accounts,
 * queue and worker status, issues, performance, settings, template files and users. Two
 * constructors choose how to reach storage: a connection string, or an endpoint URI with a token
 * credential. Each constructor stores these values in fields and then wraps one AzureTable factory
 * per record type in a Lazy. A table is constructed only when its property is first read, using
 * the stored values, and that one instance is returned on every later read. Setting the connection
 * fields before creating the wrappers is required, since the factories read those fields and not
 * the constructor arguments.
 */
using RalraTia.Model.Entities.Application;

using Azure.Core;

using System;

namespace RalraTia.Model.Entities
{
    public class ApplicationUnitOfWork
    {
        
        /// <summary>
        /// Only a null connection string is rejected; an empty or malformed value is stored as
        /// given and surfaces only when a table is first built.
        /// </summary>
        public ApplicationUnitOfWork(string connectionString)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            // Every table is created with the first string as its table name and the second as a
            // further identifier passed to AzureTable; nothing here validates either string.
            _accountTable = new Lazy<IAzureTable<Application.AccountRecord>>(() => new AzureTable<Application.AccountRecord>("Accounts", "RalraTia.Model.AccountRecord", _connectionString));
            _customerQueueStatusTable = new Lazy<IAzureTable<Application.CustomerQueueStatusRecord>>(() => new AzureTable<Application.CustomerQueueStatusRecord>("CustomerQueueStatus", "RalraTia.Model.CustomerQueueStatusRecord", _connectionString));
            // This table receives the same second argument, "RalraTia.Model.OptParameter", as the
            // OptParams table of AccountUnitOfWork, although its record type is
            // DefaultAccountOptParamRecord.
            _defaultAccountOptParamTable = new Lazy<IAzureTable<Application.DefaultAccountOptParamRecord>>(() => new AzureTable<Application.DefaultAccountOptParamRecord>("DefaultAccountOptParams", "RalraTia.Model.OptParameter", _connectionString));
            _fileLocationTable = new Lazy<IAzureTable<Application.FileLocationRecord>>(() => new AzureTable<Application.FileLocationRecord>("FileLocations", "RalraTia.Model.FileLocationRecord", _connectionString));
            _issueTable = new Lazy<IAzureTable<Application.IssueRecord>>(() => new AzureTable<Application.IssueRecord>("Issues", "RalraTia.Model.IssueRecord", _connectionString));
            _optStatusTable = new Lazy<IAzureTable<Application.OptStatusRecord>>(() => new AzureTable<Application.OptStatusRecord>("OptStatus", "RalraTia.Model.OptStatus", _connectionString));
            _performanceTable = new Lazy<IAzureTable<Application.PerformanceRecord>>(() => new AzureTable<Application.PerformanceRecord>("Performance", "RalraTia.Model.PerformanceItem", _connectionString));
            _settingsTable = new Lazy<IAzureTable<Application.SettingRecord>>(() => new AzureTable<Application.SettingRecord>("Settings", "RalraTia.Model.SettingItem", _connectionString));
            _statusTable = new Lazy<IAzureTable<Application.StatusRecord>>(() => new AzureTable<Application.StatusRecord>("Status", "RalraTia.Model.Status", _connectionString));
            _templateFileTable = new Lazy<IAzureTable<Application.TemplateFileRecord>>(() => new AzureTable<Application.TemplateFileRecord>("TemplateFiles", "RalraTia.Model.TemplateFileItem", _connectionString));
            _userTable = new Lazy<IAzureTable<Application.UserRecord>>(() => new AzureTable<Application.UserRecord>("Users", "RalraTia.Model.UserSetting", _connectionString));
            _workerStatusTable = new Lazy<IAzureTable<Application.WorkerStatusRecord>>(() => new AzureTable<Application.WorkerStatusRecord>("WorkerStatus", "RalraTia.Model.WorkerStatus", _connectionString));
        }

        /// <summary>
        /// Mirrors the connection-string constructor, but each table receives the parsed URI and
        /// the credential instead of a connection string.
        /// </summary>
        public ApplicationUnitOfWork(string uri, object tokenCredential)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            if (tokenCredential == null) throw new ArgumentNullException(nameof(tokenCredential));
            // A malformed or relative URI string makes the Uri constructor throw
            // UriFormatException here, before any table is created.
            _uri = new Uri(uri);
            // A non-null object that is not a TokenCredential passes the check above but becomes
            // null through this as-cast, and that null value is what every table factory receives.
            _tokenCredential = tokenCredential as TokenCredential;
            // The factories read _uri and _tokenCredential when a property is first read, so both
            // fields must already be assigned at this point.
            _accountTable = new Lazy<IAzureTable<Application.AccountRecord>>(() => new AzureTable<Application.AccountRecord>("Accounts", "RalraTia.Model.AccountRecord", _uri, _tokenCredential));
            _customerQueueStatusTable = new Lazy<IAzureTable<Application.CustomerQueueStatusRecord>>(() => new AzureTable<Application.CustomerQueueStatusRecord>("CustomerQueueStatus", "RalraTia.Model.CustomerQueueStatusRecord", _uri, _tokenCredential));
            _defaultAccountOptParamTable = new Lazy<IAzureTable<Application.DefaultAccountOptParamRecord>>(() => new AzureTable<Application.DefaultAccountOptParamRecord>("DefaultAccountOptParams", "RalraTia.Model.OptParameter", _uri, _tokenCredential));
            _fileLocationTable = new Lazy<IAzureTable<Application.FileLocationRecord>>(() => new AzureTable<Application.FileLocationRecord>("FileLocations", "RalraTia.Model.FileLocationRecord", _uri, _tokenCredential));
            _issueTable = new Lazy<IAzureTable<Application.IssueRecord>>(() => new AzureTable<Application.IssueRecord>("Issues", "RalraTia.Model.IssueRecord", _uri, _tokenCredential));
            _optStatusTable = new Lazy<IAzureTable<Application.OptStatusRecord>>(() => new AzureTable<Application.OptStatusRecord>("OptStatus", "RalraTia.Model.OptStatus", _uri, _tokenCredential));
            _performanceTable = new Lazy<IAzureTable<Application.PerformanceRecord>>(() => new AzureTable<Application.PerformanceRecord>("Performance", "RalraTia.Model.PerformanceItem", _uri, _tokenCredential));
            _settingsTable = new Lazy<IAzureTable<Application.SettingRecord>>(() => new AzureTable<Application.SettingRecord>("Settings", "RalraTia.Model.SettingItem", _uri, _tokenCredential));
            _statusTable = new Lazy<IAzureTable<Application.StatusRecord>>(() => new AzureTable<Application.StatusRecord>("Status", "RalraTia.Model.Status", _uri, _tokenCredential));
            _templateFileTable = new Lazy<IAzureTable<Application.TemplateFileRecord>>(() => new AzureTable<Application.TemplateFileRecord>("TemplateFiles", "RalraTia.Model.TemplateFileItem", _uri, _tokenCredential));
            _userTable = new Lazy<IAzureTable<Application.UserRecord>>(() => new AzureTable<Application.UserRecord>("Users", "RalraTia.Model.UserSetting", _uri, _tokenCredential));
            _workerStatusTable = new Lazy<IAzureTable<Application.WorkerStatusRecord>>(() => new AzureTable<Application.WorkerStatusRecord>("WorkerStatus", "RalraTia.Model.WorkerStatus", _uri, _tokenCredential));
        }

        /// <summary>
        /// The property types use the short names imported by the using directive; they refer to
        /// the same Application record types that the Lazy fields declare.
        /// </summary>
        public IAzureTable<AccountRecord> Accounts { get => _accountTable.Value; }
        public IAzureTable<CustomerQueueStatusRecord> CustomerQueueStatus { get => _customerQueueStatusTable.Value; }
        /// <summary>
        /// The property is named DefaultAccountParams, while the underlying table name is
        /// DefaultAccountOptParams.
        /// </summary>
        public IAzureTable<DefaultAccountOptParamRecord> DefaultAccountParams { get => _defaultAccountOptParamTable.Value; }
        public IAzureTable<FileLocationRecord> FileLocations { get => _fileLocationTable.Value; }
        public IAzureTable<IssueRecord> Issues { get => _issueTable.Value; }
        public IAzureTable<OptStatusRecord> OptStatus { get => _optStatusTable.Value; }
        public IAzureTable<PerformanceRecord> Performance { get => _performanceTable.Value; }
        public IAzureTable<SettingRecord> Settings { get => _settingsTable.Value; }
        public IAzureTable<StatusRecord> Status { get => _statusTable.Value; }
        public IAzureTable<TemplateFileRecord> TemplateFiles { get => _templateFileTable.Value; }
        public IAzureTable<UserRecord> Users { get => _userTable.Value; }
        /// <summary>
        /// Reading any of these properties builds its table once, through Lazy's default
        /// thread-safe mode, and returns the cached instance afterwards. An exception from a
        /// factory is cached and thrown again on each later read.
        /// </summary>
        public IAzureTable<WorkerStatusRecord> WorkerStatus { get => _workerStatusTable.Value; }

        /// <summary>
        /// Only the pair of fields for the constructor that ran is populated; the fields of the
        /// other way of connecting stay null for the object's lifetime.
        /// </summary>
        private string _connectionString = null;
        private Uri _uri = null;
        private TokenCredential _tokenCredential = null;
        /// <summary>
        /// The wrappers are readonly and set only in a constructor, so one object always talks to
        /// the same twelve tables.
        /// </summary>
        readonly Lazy<IAzureTable<Application.AccountRecord>> _accountTable = null;
        readonly Lazy<IAzureTable<Application.CustomerQueueStatusRecord>> _customerQueueStatusTable = null;
        readonly Lazy<IAzureTable<Application.DefaultAccountOptParamRecord>> _defaultAccountOptParamTable = null;
        readonly Lazy<IAzureTable<Application.FileLocationRecord>> _fileLocationTable = null;
        readonly Lazy<IAzureTable<Application.IssueRecord>> _issueTable = null;
        readonly Lazy<IAzureTable<Application.OptStatusRecord>> _optStatusTable = null;
        readonly Lazy<IAzureTable<Application.PerformanceRecord>> _performanceTable = null;
        readonly Lazy<IAzureTable<Application.SettingRecord>> _settingsTable = null;
        readonly Lazy<IAzureTable<Application.StatusRecord>> _statusTable = null;
        readonly Lazy<IAzureTable<Application.TemplateFileRecord>> _templateFileTable = null;
        readonly Lazy<IAzureTable<Application.UserRecord>> _userTable = null;
        readonly Lazy<IAzureTable<Application.WorkerStatusRecord>> _workerStatusTable = null;
    }
}
