namespace UPSMonitorService
{
    /// <summary>
    /// Declares a callback signature that takes no arguments and returns nothing.
    /// </summary>
    public delegate void ScheduleChangeDelegate();
}
