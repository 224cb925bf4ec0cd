/*
 * Builds and sends the optimiser request for one scenario. LoadParameters reads the OptParams
 * table: the default-level parameters first, then the scenario's own, which replace a default of
 * the same name and type. Model parameters go to ModelParameters and PE parameters to
 * PEParameters; database parameters are not part of the request. SendOptRequest sends the request
 * to the Request topic. Setting another Scenario marks the parameters as not loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure.Core;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;

namespace RalraTia.Core.Azure
{
    public class OptimizerManager
    {
        IConfig configMan;
        OptParamTable _paramTable;
        ServiceBusMessenger _messenger;
        string _scenario;

        public OptimizerManager(IConfig ConfigManager)
        {
            configMan = ConfigManager;
        }

        public string Scenario
        {
            get { return _scenario; }
            set
            {
                if (_scenario != value)
                {
                    _scenario = value;
                    ParametersLoaded = false;
                }
            }
        }

        public bool ParametersLoaded { get; private set; }

        internal OptimizerRequest Request { get; private set; }

        OptParamTable ParamTable
        {
            get
            {
                if (_paramTable == null)
                {
                    var tokenCredential = configMan.TokenCredential as TokenCredential;
                    if (tokenCredential != null)
                        _paramTable = new OptParamTable(configMan.UserTableEndpoint, tokenCredential);
                    else
                        _paramTable = new OptParamTable(configMan.UserConnectionString);
                }
                return _paramTable;
            }
        }

        ServiceBusMessenger Messenger
        {
            get
            {
                if (_messenger == null)
                    _messenger = new ServiceBusMessenger(configMan, null, Topics.Request);
                return _messenger;
            }
        }

        public async Task LoadParameters()
        {
            var request = new OptimizerRequest { UserID = configMan.UserID, ScenarioID = Scenario };
            await Task.Run(() =>
            {
                // The level is stored by name, so it is matched here rather than in the query.
                var records = ParamTable.Query(t => t.PartitionKey != string.Empty).ToList();
                AddParameters(request, records.Where(t => t.Level == OptParameterLevel.Default));
                AddParameters(request, records.Where(t => t.Level == OptParameterLevel.Scenario && t.ScenarioOrProject == request.ScenarioID));
            });
            Request = request;
            ParametersLoaded = true;
        }

        void AddParameters(OptimizerRequest request, IEnumerable<OptParamRecord> records)
        {
            foreach (var record in records)
            {
                List<OptParamTransport> list;
                if (record.ParamType == OptParameterType.Model.ToString())
                    list = request.ModelParameters;
                else if (record.ParamType == OptParameterType.PE.ToString())
                    list = request.PEParameters;
                else
                    continue;
                list.RemoveAll(p => p.Name == record.Name);
                list.Add(record.ToOptParamTransport());
            }
        }

        public Task SendOptRequest()
        {
            return Messenger.SendMessage(Request);
        }
    }
}
