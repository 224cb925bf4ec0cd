/*
 * Lists service kinds an issue can belong to; Optimizer only.
 */
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;

namespace RalraTia.Model.Entities.Application
{
    public enum IssueServiceType
    {
        Optimizer
    }
}
