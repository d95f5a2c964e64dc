/*
 * JSON shapes for planned vacations, snapshots of them, and balances of planning vacation days.
 * Deserialization throws JsonException when a property marked JsonRequired is absent, and the
 * calendar-date converter strips the time from planned vacation dates on both read and write.
 */
using System;
using System.Text.Json.Serialization;

namespace Solo.Connector1C.Client.Types
{
    public sealed class PlannedVacation
    {
        public Guid LegalEntityExternalId { get; set; }
        public Guid EmployeeContractExternalId { get; set; }
        public Guid VacationTypeId { get; set; }
        [JsonConverter(typeof(CalendarDateJsonConverter))]
        public DateTime StartDate { get; set; }
        [JsonConverter(typeof(CalendarDateJsonConverter))]
        public DateTime FinishDate { get; set; }
        public int DaysCount { get; set; }
        public string? PlanningDocumentExternalId { get; set; }
    }

    public sealed class PlannedVacationsSnapshot
    {
        public bool IsReady { get; set; }
        public bool CoversAllSource { get; set; }
        /// <summary>
        /// Items must be present in the JSON; the initializer covers only objects built in code.
        /// </summary>
        [JsonRequired] public System.Collections.Generic.List<PlannedVacation> Items { get; set; } = new();
    }

    public sealed class PlanningVacationDays
    {
        [JsonRequired]
        public Guid LegalEntityExternalId { get; set; }

        [JsonRequired]
        public string EmployeeContractExternalId { get; set; } = string.Empty;

        [JsonRequired]
        public Guid VacationTypeId { get; set; }

        [JsonRequired]
        public double DaysCount { get; set; }

        /// <summary>
        /// ValidUntil has no calendar-date converter, so any time part is kept.
        /// </summary>
        public DateTime? ValidUntil { get; set; }

        /// <summary>
        /// IsUsed is true when the property is absent from the JSON.
        /// </summary>
        public bool IsUsed { get; set; } = true;

        public bool IsUsedAfter { get; set; }

        public double DaysCountAfter { get; set; }
    }
}
