/*
 * Remaining vacation days for one employee contract and vacation type. Only the legal entity is
 * optional, and the other fields default to empty or zero.
 */
using System;

namespace Solo.Connector1C.Client.Types
{
    public class RemainingVacation
    {
        public Guid VacationTypeId { get; set; } = Guid.Empty;

        public double DaysCount { get; set; } = 0;

        public string EmployeeContractExternalId { get; set; } = string.Empty;

        public Guid? LegalEntityExternalId { get; set; }
    }
}
