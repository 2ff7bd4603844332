namespace Music.D
{
    /// <summary>
    /// Selected Chart
    /// </summary>
    public enum ChartTabType
    {
        /// <summary>
        /// Explicit values map to chart tab positions.
        /// </summary>
        Billboard = 0,
        Itunes = 1,
        OfflineMusic = 2
    };
}
