using System;

namespace WelleFen.Device
{
    /// <summary>
    /// Thrown when a device call still fails after every attempt.
    /// </summary>
    [Serializable]
    public class SpfCommunicationException : Exception
    {
        public SpfCommunicationException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
