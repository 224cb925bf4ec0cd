/*
 * Separates Scenario from DistributionPrep; Scenario is zero, the default.
 */
namespace RalraTia.Model.Enums
{
    public enum ComponentType
    {
        Scenario,
        DistributionPrep
    }
}
