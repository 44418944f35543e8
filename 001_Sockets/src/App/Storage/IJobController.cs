/*
 * Describes a job controller that exposes its capacity, label, a shutdown task and a cancellation
 * source. Callers attach and detach four kinds of listeners through matching Add and Remove pairs.
 * The three message-based callback types used by those listeners are declared alongside the
 * interface.
 */
using System;
using Seldevel.Model;

namespace App.Storage
{
    public interface IJobController
    {
        int Capacity { get; }

        System.Threading.Tasks.Task ShutdownAsync { get; }

        string Label { get; }

        void AddDataListener(DataPayload listener);

        void RemoveDataListener(DataPayload listener);

        void AddMessageListener(MessageCallback listener);

        void RemoveMessageListener(MessageCallback listener);

        void AddErrorListener(ErrorCallback listener);

        void RemoveErrorListener(ErrorCallback listener);

        void AddWarningListener(WarningCallback listener);

        void RemoveWarningListener(WarningCallback listener);

        /// <summary>
        /// The interface exposes the source itself and not only its token, so a holder can both
        /// request cancellation and observe it.
        /// </summary>
        System.Threading.CancellationTokenSource Cancellation { get; }
    }

    public delegate void MessageCallback(string message);

    public delegate void WarningCallback(string message);

    /// <summary>
    /// Only the error callback carries an exception as well as the message text.
    /// </summary>
    public delegate void ErrorCallback(string message, System.Exception exception);
}
