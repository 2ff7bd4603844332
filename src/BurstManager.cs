namespace Music
{
    /// <summary>
    /// Each call waits the window; only the last call of a burst gets false.
    /// </summary>
    public class BurstManager
    {
        private readonly int milliseconds;
        private long lastCall;

        public BurstManager(int milliseconds)
        {
            this.milliseconds = milliseconds;
        }

        public async Task<bool> IsBursting()
        {
            long call = Interlocked.Increment(ref lastCall);
            await Task.Delay(milliseconds);
            return Interlocked.Read(ref lastCall) != call;
        }
    }
}
