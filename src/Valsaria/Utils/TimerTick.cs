namespace Valsaria.Utils
{
    /// <summary>
    /// Called on every Timer tick with the tick count and the time since start; returning false
    /// stops the timer.
    /// </summary>
    public delegate bool TimerTick(int tick, int timespan);
}
