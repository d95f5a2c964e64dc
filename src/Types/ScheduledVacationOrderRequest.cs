using System;

namespace Solo.Connector1C.Client.Types
{
    /// <summary>
    /// One revision of an order request; its message id is ScheduledVacationOrderContract.MessageId.
    /// </summary>
    public class ScheduledVacationOrderRequest
    {
        public Guid OperationId { get; set; }
        public int Revision { get; set; }
    }
}
