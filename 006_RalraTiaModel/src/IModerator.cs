/*
 * Declares a message hub with eleven events, each paired with an On method taking a sender and a
 * payload of the same type. An implementer can raise each event from its matching On method.
 */
using System;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Entities.Application;

namespace RalraTia.Model
{
    public interface IModerator
    {
        event EventHandler<FileChangedMessage> FileChangedMessage;
        event EventHandler<Entities.Application.StatusRecord> Status;
        event EventHandler<WorkerRequestScenario> WorkerRequestScenario;
        event EventHandler<WorkerRequestDistributionPrep> WorkerRequestDistributionPrep;
        event EventHandler<OptimizerRequest> OptimizerRequest;
        event EventHandler<StatusUpdateMessage> StatusUpdateMessage;
        event EventHandler<OptStatusDetail> OptStatusDetailMessage;
        event EventHandler<OptStatusDetailGroup> OptStatusDetailGroupMessage;
        event EventHandler<CommandRequest> CommandRequest;
        /// <summary>
        /// The payload is object, so handlers must test its runtime type themselves.
        /// </summary>
        event EventHandler<object> ServiceBusMessage;
        event EventHandler<string> ReportReadyToProcess;

        void OnFileChangedMessage(object sender, FileChangedMessage message);
        void OnStatus(object sender, Entities.Application.StatusRecord status);
        /// <summary>
        /// The overload is picked by argument type. A WorkerRequestScenario goes to the first and a
        /// WorkerRequestDistributionPrep to the second. An uncast null literal matches both and
        /// will not compile.
        /// </summary>
        void OnWorkerRequest(object sender, WorkerRequestScenario request);
        void OnWorkerRequest(object sender, WorkerRequestDistributionPrep request);
        void OnOptimizerRequest(object sender, OptimizerRequest request);
        void OnStatusUpdateMessage(object sender, StatusUpdateMessage message);
        void OnServiceBusMessage(object sender, object message);
        void OnOptStatusDetail(object sender, OptStatusDetail message);
        void OnOptStatusDetailGroup(object sender, OptStatusDetailGroup message);
        void OnCommandRequest(object sender, CommandRequest request);
        /// <summary>
        /// The scenario ID travels as a string, which is the ReportReadyToProcess payload type.
        /// </summary>
        void OnReportReadyToProcess(object sender, string scenarioID);
    }
}
