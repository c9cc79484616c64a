namespace DalleLia
{
    /// <summary>
    /// Opens the platform's store page to rate the app.
    /// </summary>
    public interface IAppRating
    {
        void RateApp();
    }
}
