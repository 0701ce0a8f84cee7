/*
 * Event arguments carrying one text message, such as a store's progress report.
 */
using System;

namespace Agent.Models
{
    public class PAgentEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
