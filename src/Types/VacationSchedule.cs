using System;
using System.Collections.Generic;

namespace Solo.Connector1C.Client.Types
{
    /// <summary>
    /// Outgoing schedule; FakeConnector1C strips the times of its dates before storing it.
    /// </summary>
    public class VacationSchedule
    {
        public Guid Id { get; set; }
        public string ExternalLegalEntityId { get; set; } = string.Empty;
        public DateTime DocumentDate { get; set; }
        public List<VacationSchedulePeriod> VacationPeriods { get; set; } = new();
    }

    public class VacationSchedulePeriod
    {
        public string ExternalEmployeeContractId { get; set; } = string.Empty;
        public Guid VacationTypeId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        /// <summary>
        /// Whole days, as in PlannedVacation.
        /// </summary>
        public int DaysCount { get; set; }
    }
}
