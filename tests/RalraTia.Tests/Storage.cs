using System;

namespace RalraTia.Tests
{
    /// <summary>Azurite, started by scripts/test.sh, reached the way the code's connection-string paths expect.</summary>
    public static class Storage
    {
        public const string ConnectionString = "UseDevelopmentStorage=true";

        /// <summary>A name no other test uses, for a table or container of its own.</summary>
        public static string UniqueName(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
    }
}
