/*
 * Relays worker messages between components. A producer calls an On method, which raises the
 * matching event synchronously with the original sender, and subscribers attached to the shared
 * Current instance receive it. Scenario and distribution-prep requests share the overloaded
 * OnWorkerRequest, chosen by the argument's type. Each raise is null-guarded, so a message with no
 * subscriber is dropped.
 */
using System;

namespace RalraTia.Model
{
    public class Moderator : IModerator
    {
        private static Moderator _current;
        public Moderator()
        {

        }

        /// <summary>
        /// Returns a singleton of the type of the Current Moderator, defaults to new Moderator();
        /// </summary>
        public static Moderator Current
        {
            get
            {
                // Created on first read if nothing was assigned; setting null makes the next read
                // create a fresh Moderator.
                if (_current == null)
                    _current = new Moderator();
                return _current;
            }
            set
            {
                // Replacing Current does not move subscriptions: handlers on the old instance stop
                // hearing producers that read the new one, so assign a derived Moderator before
                // anything subscribes.
                if (_current != value)
                {
                    _current = value;
                }
            }
        }

        public event EventHandler<WorkerRequestScenario> WorkerRequestScenario;

        public void OnWorkerRequest(object sender, WorkerRequestScenario request)
        {
            // Raised on the caller's thread; a handler that throws stops later handlers, and the
            // exception reaches the caller.
            WorkerRequestScenario?.Invoke(sender, request);
        }


        public event EventHandler<WorkerRequestDistributionPrep> WorkerRequestDistributionPrep;

        /// <summary>
        /// Shares its name with the scenario overload; the compile-time type of request decides
        /// which event is raised.
        /// </summary>
        public void OnWorkerRequest(object sender, WorkerRequestDistributionPrep request)
        {
            WorkerRequestDistributionPrep?.Invoke(sender, request);
        }

        public event EventHandler<ProcessStatusRequest> ProcessStatusRequest;

        public void OnProcessStatusRequest(object sender, ProcessStatusRequest request)
        {
            ProcessStatusRequest?.Invoke(sender, request);
        }

        public event EventHandler<FileChangedMessage> FileChangedMessage;

        public void OnFileChangedMessage(object sender, FileChangedMessage message)
        {
            FileChangedMessage?.Invoke(sender, message);
        }

        /// <summary>
        /// Carries an Entities.Application StatusRecord, separate from the StatusUpdateMessage
        /// event below.
        /// </summary>
        public event EventHandler<Entities.Application.StatusRecord> Status;
        public void OnStatus(object sender, Entities.Application.StatusRecord status)
        {
            Status?.Invoke(sender, status);
        }

        public event EventHandler<StatusUpdateMessage> StatusUpdateMessage;
        public void OnStatusUpdateMessage( object sender, StatusUpdateMessage statusUpdateMessage )
        {
            StatusUpdateMessage?.Invoke(sender, statusUpdateMessage);
        }


        public event EventHandler<OptimizerRequest> OptimizerRequest;
        public void OnOptimizerRequest( object sender, OptimizerRequest request )
        {
            OptimizerRequest?.Invoke(sender, request);
        }


        public event EventHandler<object> ServiceBusMessage;

        /// <summary>
        /// Takes any object, so subscribers must test the message's type themselves.
        /// </summary>
        public void OnServiceBusMessage(object sender, object message)
        {
            ServiceBusMessage?.Invoke(sender, message);
        }



        public event EventHandler<LogItem> LogUpdate;

        public void OnLogUpdate(object sender, LogItem LogUpdateMessage)
        {
            LogUpdate?.Invoke(sender, LogUpdateMessage);
        }


        public event EventHandler<OptStatusDetail> OptStatusDetailMessage;
        public void OnOptStatusDetail(object sender, OptStatusDetail message)
        {
            OptStatusDetailMessage?.Invoke(sender, message);
        }

        public event EventHandler<OptStatusDetailGroup> OptStatusDetailGroupMessage;
        public void OnOptStatusDetailGroup(object sender, OptStatusDetailGroup message)
        {
            OptStatusDetailGroupMessage?.Invoke(sender, message);
        }

        public event EventHandler<CommandRequest> CommandRequest;

        public void OnCommandRequest(object sender, CommandRequest request)
        {
            CommandRequest?.Invoke(sender, request);
        }

        public event EventHandler<string> ReportReadyToProcess;

        /// <summary>
        /// Passes only the scenario ID string, not a message object.
        /// </summary>
        public void OnReportReadyToProcess(object sender, string scenarioID)
        {
            ReportReadyToProcess?.Invoke(sender, scenarioID);
        }

    }
}
