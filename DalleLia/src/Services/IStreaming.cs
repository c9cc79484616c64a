namespace DalleLia.Services
{
    /// <summary>
    /// Plays a stream on the platform; each head registers its own with DependencyService.
    /// </summary>
    public interface IStreaming
    {
        void Play(string dataSource);
        void Stop();
    }
}
