/*
 * Copies only a parameter record's Name, Value and QuoteParameter into a new OptParamTransport;
 * all other fields are dropped.
 */
namespace RalraTia.Model.Entities.Account;

public static class OptParameterExtensions
{
    public static OptParamTransport ToOptParamTransport(this OptParamRecord op)
    {
        return new OptParamTransport()
        {
            Name = op.Name,
            Value = op.Value,
            QuoteParameter = op.QuoteParameter,
        };
    }
}
