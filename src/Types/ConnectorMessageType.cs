namespace Solo.Connector1C.Client.Types
{
    /// <summary>
    /// Travels by name, as Connector1CJsonHelper serializes enums as strings.
    /// </summary>
    public enum ConnectorMessageType
    {
        VacationOrder,
        ScheduledVacationOrderResult,
        VacationRequest,
        SignedVacationOrder,
        PlanningVacationDays,
        PlannedVacationsSnapshot,
        VacationSchedule,
        ScheduledVacationOrderRequest,
        SignedScheduledVacationOrder
    }
}
