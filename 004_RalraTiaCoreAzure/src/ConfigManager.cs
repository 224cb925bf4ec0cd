/*
 * Loads a user's settings and secrets into an IConfig. LoadUser reads the user record from a
 * storage table, using a token when the config carries a TokenCredential and a connection string
 * otherwise. It copies the name and container onto the config, then reads the account to pick the
 * default optimizer queue. LoadSecrets then authenticates to a key vault with a client secret and
 * fetches the storage key and connection strings, writing them to both the user and the config.
 * The users field is set only by LoadUser, so SaveUser depends on an earlier LoadUser call.
 */
using System;
using Azure.Core;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using RalraTia.Model;
using RalraTia.Model.Entities.Application;

namespace  RalraTia.Core.Azure
{
    public class ConfigManager : IConfigManager
    {
        #region Azure
        /// <summary>
        /// A Connection String to the Azure Resource that contains Table
        /// </summary>
        public string TableConnectionString { get; set; }
        /// <summary>
        /// The name of the Azure Vault Name or it's end point value 
        /// </summary>
        public string KeyVaultName { get; set; }
        public Uri KeyVaultUri { get; set; }
        /// <summary>
        /// Microsoft Azure Tenant ID
        /// </summary>
        public string TenantID { get; set; }
        /// <summary>
        /// Microsoft Azure Client ID
        /// </summary>
        public string ClientID { get; set; }

        /// <summary>
        /// Microsoft Secret paired to the ClientID
        /// </summary>
        public string ClientSecret { get; set; }
        #endregion

        /// <summary>
        /// Holds the table from the most recent LoadUser call; SaveUser writes through it.
        /// </summary>
        UserTable users;

        public UserSetting LoadUser(IConfig config)
        {
            if (string.IsNullOrEmpty(config.UserID)) throw new Exception("UserID not set in Config");
            TokenCredential cred = config.TokenCredential as TokenCredential;
            if (cred == null)
            {
                // When set, TableConnectionString is preferred over config.AdminConnectionString.
                if (string.IsNullOrEmpty(TableConnectionString))
                    users = new UserTable(config.AdminConnectionString);
                else
                    users = new UserTable(TableConnectionString);
            }
            else
            {
                users = new UserTable(config.AdminTableEndPoint, cred);
            }

            UserRecord rec = users.GetRecord(config.UserID);
            if (rec == null) throw new Exception("User not found");
            config.UserName = rec.CustomerName;
            // LoadSecrets uses UserContainerName as the name of the storage-key secret, so
            // LoadUser(config) must run before LoadSecrets.
            config.UserContainerName= rec.UserStorageAccount;
            var acc = LoadAccount(config,rec.AccountID);
            if (acc == null) throw new Exception("Account not found");

            // When the account's queue is null or empty, the default becomes
            // "incoming_optimization".
            config.DefaultOptimizerQueue = string.IsNullOrEmpty(acc.OptimizerQueue) ? "incoming_optimization" : acc.OptimizerQueue;
            return new UserSetting().MapFromUserRecord(rec);

        }
        /// <summary>
        /// Unlike the other overload, this one leaves config unchanged and ignores
        /// TableConnectionString.
        /// </summary>
        public UserSetting LoadUser(IConfig config, string userid )
        {
            TokenCredential cred = config.TokenCredential as TokenCredential;
            if (cred == null)
                users = new UserTable(config.AdminConnectionString);
            else
                users = new UserTable(config.AdminTableEndPoint, cred);

            UserRecord rec = users.GetRecord(userid);
            if (rec == null) throw new Exception("User not found");

            return new UserSetting().MapFromUserRecord(rec);
        }

        public bool SaveUser(UserSetting userSetting)
        {
            return users.Upsert(userSetting.MapToUserRecord());
        }
        /// <summary>
        /// Load Secrets requires the TenantID, ClientID, ClientSecret, UserVault, UserStorageAccount.  It will retrieve the 
        /// User Setting details as well as the User's BlobStorage, Azure AdminConnectionString, SBConnectionString
        /// </summary>
        /// <exception cref="Exception"></exception>
        public UserSetting LoadSecrets(IConfig config, UserSetting user)
        {
            // All four settings are checked before any vault call. Either the vault name or the
            // vault URI is enough.
            if (string.IsNullOrEmpty(KeyVaultName) && KeyVaultUri == null) 
            { 
                throw new Exception("KeyVaultName or KeyVaultUri not set"); 
            }
            if (string.IsNullOrEmpty(TenantID)) 
            { 
                throw new Exception("TenantID is not set");
            }
            if (string.IsNullOrEmpty(ClientID)) 
            { 
                throw new Exception("ClientID is not set");
            }
            if (string.IsNullOrEmpty(ClientSecret)) 
            {
                throw new Exception("ClientSecret not set.");
            }

            ClientSecretCredential credential = new ClientSecretCredential(TenantID, ClientID, ClientSecret);
            SecretClient secretClient;
            if (KeyVaultUri!=null)
            {

                secretClient = new SecretClient(KeyVaultUri, credential);

            }
            else
            {
                secretClient = new SecretClient(new Uri($"https://{KeyVaultName}.vault.azure.net/"), credential);

            }
            // The storage key must be set before GetUserStorageConnectionString runs on the next
            // line. GetSecret throws when no secret has that name.
            user.UserStorageAccountKey=secretClient.GetSecret(config.UserContainerName).Value.Value;
            config.UserConnectionString = user.GetUserStorageConnectionString();
            user.MoselSAS = secretClient.GetSecret("MoselSAS").Value.Value;

            // The chained assignment stores each secret on both the user and the config.
            config.SBConnectionString = user.ServiceBusConnectionString = secretClient.GetSecret("ServiceBusConnectionString").Value.Value;
            config.AdminConnectionString = user.AdminStorageConnectionString = secretClient.GetSecret("AdminStorageConnectionString").Value.Value;
            return user;
        }


        private AccountRecord LoadAccount(IConfig config, string RowKey)
        {

            AccountTable accounts;
            // The token path needs both a credential and an endpoint, unlike LoadUser, which
            // checks only the credential. The fallback, as in LoadUser, prefers
            // TableConnectionString over config.AdminConnectionString.
            if (config.TokenCredential !=null && config.AdminTableEndPoint != null)
                accounts = new AccountTable(config.AdminTableEndPoint, config.TokenCredential as TokenCredential);
            else
                accounts = new AccountTable(string.IsNullOrEmpty(TableConnectionString) ? config.AdminConnectionString : TableConnectionString);
            return accounts.GetRecord(RowKey);
        }
    }
}
