/*
 * Extends UserRecord with four extra string properties and maps values between the two types. The
 * mappers copy the UserRecord fields in both directions and leave the extra properties out. As a
 * result, values such as the storage account key exist only on the UserSetting object and are not
 * carried into a UserRecord produced from it.
 */
using RalraTia.Model.Entities.Application;

using System.Collections.Generic;
using System.Linq;

namespace RalraTia.Model
{
    public class UserSetting : UserRecord
    {
        public string AdminStorageConnectionString { get; set; }
        public string ServiceBusConnectionString { get; set; }
        public string MoselSAS { get; set; }
        public string UserStorageAccountKey { get; set; }

        public string GetUserStorageConnectionString()
        {
            // Builds an HTTPS storage connection string from UserStorageAccount and
            // UserStorageAccountKey. For example, account "store1" with key "k1" gives
            // "DefaultEndpointsProtocol=https;AccountName=store1;AccountKey=k1;EndpointSuffix=core.windows.net".
            // A null value is interpolated as empty text.
            return $"DefaultEndpointsProtocol=https;AccountName={UserStorageAccount};AccountKey={UserStorageAccountKey};EndpointSuffix=core.windows.net";
        }

        #region Mappers
        /// <summary>
        /// Overwrites this instance's record fields with those of the given user and returns this,
        /// so it can be chained after new UserSetting(). A null user throws NullReferenceException
        /// on the first read, and the four extra properties keep their previous values.
        /// </summary>
        public UserSetting MapFromUserRecord(UserRecord user)
        {
            RowKey = user.RowKey;
            ID = user.ID;
            AccountID = user.AccountID;
            CustomerName = user.CustomerName;
            Company = user.Company;
            Email = user.Email;
            Phone = user.Phone;
            UserStorageAccount = user.UserStorageAccount;
            AdminKeyVault = user.AdminKeyVault;
            DBVersion = user.DBVersion;
            MoselVersion = user.MoselVersion;
            WorkerVersion = user.WorkerVersion;
            PostgresWorkerTemplate = user.PostgresWorkerTemplate;
            PostgresWorkerDebugTemplate = user.PostgresWorkerDebugTemplate;
            WorkerDistributionPrepVersion = user.WorkerDistributionPrepVersion;
            WorkerDistributionPrepTemplate = user.WorkerDistributionPrepTemplate;
            WorkerDistributionPrepDebugTemplate = user.WorkerDistributionPrepDebugTemplate;
            AutoUpdate = user.AutoUpdate;
            AutoUpdateVisible = user.AutoUpdateVisible;
            AutoUploadDataTemplate = user.AutoUploadDataTemplate;
            AutoUploadDataTemplateVisible = user.AutoUploadDataTemplateVisible;

            return this;
        }

        public UserRecord MapToUserRecord()
        {
            // Returns a new plain UserRecord rather than this object, so the connection strings,
            // the SAS value and the storage key are not included in the result.
            return new UserRecord()
            {
                RowKey = RowKey,
                ID = ID,
                AccountID = AccountID,
                CustomerName = CustomerName,
                Company = Company,
                Email = Email,
                Phone = Phone,
                UserStorageAccount = UserStorageAccount,
                AdminKeyVault = AdminKeyVault,
                DBVersion = DBVersion,
                MoselVersion = MoselVersion,
                WorkerVersion = WorkerVersion,
                PostgresWorkerTemplate = PostgresWorkerTemplate,
                PostgresWorkerDebugTemplate = PostgresWorkerDebugTemplate,
                WorkerDistributionPrepVersion = WorkerDistributionPrepVersion,
                WorkerDistributionPrepTemplate = WorkerDistributionPrepTemplate,
                WorkerDistributionPrepDebugTemplate = WorkerDistributionPrepDebugTemplate,
                AutoUpdate = AutoUpdate,
                AutoUpdateVisible = AutoUpdateVisible,
                AutoUploadDataTemplate = AutoUploadDataTemplate,
                AutoUploadDataTemplateVisible = AutoUploadDataTemplateVisible
            };
        }

        /// <summary>
        /// Uses no state of the instance it is called on; each input record is mapped into a fresh
        /// UserSetting. An empty sequence gives an empty list, and a null sequence makes Select
        /// throw ArgumentNullException.
        /// </summary>
        public List<UserSetting> MapFromUserRecords(IEnumerable<UserRecord> users)
        {
            List<UserSetting> userList = new List<UserSetting>();
            userList.AddRange(users.Select(x => new UserSetting().MapFromUserRecord(x)).ToList());
            return userList;
        }
        #endregion
    }
}
