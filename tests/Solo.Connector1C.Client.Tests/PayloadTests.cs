/*
 * Checks how the shared JSON options read and write incoming payload types. Missing required
 * properties throw JsonException, and an absent isUsed reads as true. Dates keep their written
 * calendar day and are written without an offset. The catalog id ignores the time of the start.
 */
using Solo.Connector1C.Client.Types;
using System;
using System.Text.Json;
using Xunit;

namespace Solo.Connector1C.Client.Tests
{
    public class PayloadTests
    {
        private static T Read<T>(string json) =>
            JsonSerializer.Deserialize<T>(json, Connector1CJsonHelper.Options)!;

        [Fact]
        public void PlanningVacationDaysNeedsRequiredPropertiesAndDefaultsIsUsed()
        {
            // daysCount 2.5 is accepted, so days here may be fractional.
            var json = $"{{\"legalEntityExternalId\":\"{Guid.NewGuid()}\",\"employeeContractExternalId\":\"C-1\","
                + $"\"vacationTypeId\":\"{Guid.NewGuid()}\",\"daysCount\":2.5}}";
            Assert.True(Read<PlanningVacationDays>(json).IsUsed);
            Assert.Throws<JsonException>(() => Read<PlanningVacationDays>(json.Replace(",\"daysCount\":2.5", "")));
        }

        [Fact]
        public void PlannedVacationsSnapshotNeedsItems()
        {
            Assert.Empty(Read<PlannedVacationsSnapshot>("{\"isReady\":true,\"items\":[]}").Items);
            // Items must be present, even if empty.
            Assert.Throws<JsonException>(() => Read<PlannedVacationsSnapshot>("{\"isReady\":true}"));
        }

        [Fact]
        public void PlannedVacationDateKeepsItsOwnCalendarDayAndIsWrittenWithoutOffset()
        {
            // 23:00 at -05:00 is 04:00 on 2 March in UTC, yet StartDate must read as 1 March, the
            // day as written.
            var vacation = Read<PlannedVacation>(
                "{\"startDate\":\"2024-03-01T23:00:00-05:00\",\"finishDate\":\"2024-03-05T00:00:00Z\"}");
            Assert.Equal(new DateTime(2024, 3, 1), vacation.StartDate);
            Assert.Contains("\"StartDate\":\"2024-03-01T00:00:00\"",
                JsonSerializer.Serialize(vacation, Connector1CJsonHelper.Options));
        }

        [Fact]
        public void CatalogIdDependsOnTheDayOfStartOnly()
        {
            Guid organization = Guid.NewGuid(), contract = Guid.NewGuid(), type = Guid.NewGuid();
            var id = PlannedVacationIdentity.CreateCatalogId(organization, contract, type, new DateTime(2024, 3, 1, 8, 0, 0));
            // 08:00 and 20:00 on 1 March give one id; 2 March gives another.
            Assert.Equal(id, PlannedVacationIdentity.CreateCatalogId(organization, contract, type, new DateTime(2024, 3, 1, 20, 0, 0)));
            Assert.NotEqual(id, PlannedVacationIdentity.CreateCatalogId(organization, contract, type, new DateTime(2024, 3, 2)));
        }
    }
}
