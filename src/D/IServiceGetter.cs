namespace Music.D
{
    /// <summary>
    /// Gives the bound AudioService once its connection has arrived.
    /// </summary>
    public interface IServiceGetter
    {
        Task<AudioService> GetService();
    }
}
