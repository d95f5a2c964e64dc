using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Solo.Connector1C.Client.Types
{
    /// <summary>
    /// Rules that every scheduled vacation order request and its message id follow.
    /// </summary>
    public static class ScheduledVacationOrderContract
    {
        public static void Validate(ScheduledVacationOrderRequest? request)
        {
            if (request == null || request.OperationId == Guid.Empty || request.Revision < 1)
                throw new ArgumentException("Invalid scheduled vacation order request.");
        }

        /// <summary>
        /// Deterministic, as PlannedVacationIdentity: every resend of a revision gets the same id,
        /// and each revision its own.
        /// </summary>
        public static Guid MessageId(Guid operationId, int revision)
        {
            var material = string.Format(
                CultureInfo.InvariantCulture,
                "scheduled-vacation-order|{0:D}|{1}",
                operationId,
                revision);
            return Guid.Parse(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(material))));
        }
    }
}
