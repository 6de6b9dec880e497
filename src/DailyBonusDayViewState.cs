public enum DailyBonusDayViewState
{
    nongathered,
    gathered,
    active,
    missed
}
