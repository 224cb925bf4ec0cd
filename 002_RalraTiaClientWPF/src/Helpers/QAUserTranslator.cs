/*
 * Switches the session to a QA account. It loads the current user's record from the admin user
 * table and derives a QA email from it. If a user with that email exists, it overwrites
 * config.UserID with that user's ID. A static flag allows only one call per process, and every
 * failure is thrown as an exception.
 */
using Azure.Core;
using Microsoft.Extensions.Logging;
using RalraTia.Core;
using RalraTia.Logging;
using RalraTia.Model.Entities.Application;
using System;
using System.Linq;

namespace RalraTia.Client.WPF.Helpers
{
    public static class QAUserTranslator
    {
        /// <summary>
        /// Set before any lookup, so even a call that failed makes every later call throw.
        /// </summary>
        private static bool _secondAttempt = false;
        private static ILogger _logger;

        public static ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = MyLoggerFactory.CreateLogger("RalraTia.Client.WPF.Helpers.QAUserTranslator");
                }
                return _logger;
            }
            set { _logger = value; }
        }

        public static void SwitchToQaUser(IConfig config)
        {
            if (_secondAttempt)
                throw new Exception("Attempting to map to a QA user a second time. This should not happen.");

            _secondAttempt = true;

            UserTable ot;
            // A TokenCredential selects endpoint-plus-credential access. Without one, the admin
            // connection string is used.
            var cred = config.TokenCredential as Azure.Core.TokenCredential;
            if (cred == null)
            {
                ot = new UserTable(config.AdminConnectionString);
            }
            else
            {
                ot = new UserTable(config.AdminTableEndPoint, cred);
            }
            var user = ot.GetRecord(config.UserID);
            if (user != null)
            {
                var origUserId = user.ID;
                var origEmail = user.Email;

                // The stored email is lowercased and trimmed, then prefixed with "qa". The query
                // must match this exact string, or the method throws.
                var qaemail = "qa"+user.Email.ToLower().Trim();
                var newUser = ot.Query(t => t.Email == qaemail).FirstOrDefault();
                if (newUser != null)
                {
                    config.UserID = newUser.ID.ToString();
                    Logger.LogInformation("Mapped UserID {0}: {1} to QA userID {2}: {3}",origUserId, origEmail, newUser.ID, newUser.Email);
                    return;
                }
                else 
                {
                    throw new Exception("Could not find QA user for email '" + qaemail + "'");
                }
            }
            else 
            {
                throw new Exception("Current user could not be detected for QA user translation");
            }
        }
    }
}
