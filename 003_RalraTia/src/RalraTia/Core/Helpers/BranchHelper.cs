using System;
using System.Collections.Generic;
using System.Linq;

namespace RalraTia.Core.Helpers
{
    public static class BranchHelper
    {
        /// <summary>
        /// Determines if the branchInput exist within the list of branchesToCheck.
        /// </summary>
        /// <param name="branchInputStr">The branch to validate</param>
        /// <param name="branchesToCheck">List of branches to check against</param>
        public static bool InBranch(string branchInputStr, params string[] branchesToCheck)
        {
            // Get List of branches
            char[] charSeparators = new char[] { ',', ';' };
            List<string> branchInputLst = new List<string>();

            foreach (string branch in branchInputStr.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                branchInputLst.Add(branch.Trim().ToLower());
            }

            foreach (string branchCheck in branchesToCheck)
            {
                if (branchInputLst.Any(t => t == branchCheck.ToLower()))
                    return true;
            }

            return false;
        }
    }
}
