/*
 * Stores one named parameter value in table storage, keyed by level, name and an optional scenario
 * or project, so the same name can exist at several levels. Each key part's setter recomputes
 * RowKey when its value changes. ToString renders the pair as a name=value assignment.
 */
using Newtonsoft.Json;
using RalraTia.Model.Constants;
using Azure.Data.Tables;
using RalraTia.Model.Enums;

namespace RalraTia.Model.Entities.Account;
public class OptParamRecord : TableEntityBase
{
    public override string PartitionKey { get; set; } = "RalraTia.Model.OptParameter";
    string _scenarioOrProject;
    OptParameterLevel _level = OptParameterLevel.Default;

    public string ScenarioOrProject
    {
        get { return _scenarioOrProject; }
        set
        {
            if (_scenarioOrProject != value)
            {
                _scenarioOrProject = value;
                CalcKey();
            }
        }
    }

    [EntityEnumPropertyConverter]
    public OptParameterLevel Level
    {
        get { return _level; }
        set
        {
            if (_level != value)
            {
                _level = value;
                CalcKey();
            }
        }
    }

    string _name;
    public string Name
    {
        get { return _name; }
        set
        {
            if (_name != value)
            {
                _name = value;
                CalcKey();
            }
        }
    }

    public string Value { get; set; }

    public string ParamType { get; set; }

    /// <summary>
    /// Updates RowKey
    /// </summary>

    void CalcKey()
    {
        // Example: Level Default and Name MaxIter give Default_MaxIter; adding ScenarioOrProject
        // S1 gives Default_MaxIter_S1. Key parts that are still null appear as empty text.
        if (string.IsNullOrEmpty(ScenarioOrProject)) RowKey = Level.ToString() + "_" + Name;
        else RowKey = Level.ToString() + "_" + Name + "_" + ScenarioOrProject;
    }
    public string Description { get; set; }
    public bool UserEditable { get; set; } = true;
    public bool QuoteParameter { get; set; } = false;
    public bool VisibleToUser { get; set; } = true;

    public override string ToString()
    {
        // Name A with Value x y yields A='x y' when quoted and A=x y otherwise.
        if (QuoteParameter) return $"{Name}='{Value}'";
        else return $"{Name}={Value}";
    }
}
