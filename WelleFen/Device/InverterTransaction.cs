using System;
using System.Collections.Generic;
using JalleRel.IO.Spf;

namespace WelleFen.Device
{
    /// <summary>
    /// Runs a device call on one controller, and tries it again when the SPF layer fails.
    /// </summary>
    class InverterTransaction
    {
        public const int Attempts = 3;

        private readonly IInverter _inverter;

        public InverterTransaction(IInverter inverter)
        {
            _inverter = inverter;
        }

        /// <summary>
        /// Selects the controller and runs the call; only SpfDllException is tried again. When
        /// every attempt failed, failed gets the exceptions, and SpfCommunicationException follows
        /// unless failed throws one of its own.
        /// </summary>
        public T WithRetry<T>(SpfController controller, Func<T> call, Action<List<SpfDllException>> failed = null)
        {
            var exceptions = new List<SpfDllException>();
            while (exceptions.Count < Attempts)
            {
                try
                {
                    _inverter.Select(controller);
                    return call();
                }
                catch (SpfDllException e)
                {
                    exceptions.Add(e);
                }
            }

            if (failed != null)
                failed(exceptions);
            var last = exceptions[exceptions.Count - 1];
            throw new SpfCommunicationException(last.Message, last);
        }

        public void WithRetry(SpfController controller, Action call, Action<List<SpfDllException>> failed = null)
        {
            WithRetry(controller, () =>
            {
                call();
                return true;
            }, failed);
        }
    }
}
