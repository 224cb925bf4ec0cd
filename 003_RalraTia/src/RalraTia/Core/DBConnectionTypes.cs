/*
 * Database engines selectable through Config.DBType, which defaults to Postgres.
 */
namespace RalraTia.Core
{
    public enum DBConnectionTypes
    {
        MySql,
        Postgres
    }


}
