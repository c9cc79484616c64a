/*
 * Android service that plays a stream address in a MediaPlayer. A PLAY intent carries the address
 * in its DS extra, and each PLAY replaces whatever player is current. Stopping the service
 * releases the player through OnDestroy.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;

namespace DalleLia.Droid
{
    /// <summary>
    /// Plays the stream that StreamingService hands it, in the background.
    /// </summary>
    [Service]
    public class StreamingBackgroundService : Service
    {
        private MediaPlayer player;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.Action == "com.xamarin.action.PLAY")
            {
                // Releasing first makes a second PLAY switch streams, rather than leave the
                // earlier player sounding and unreleased.
                ReleasePlayer();
                player = new MediaPlayer();
                player.SetDataSource(this, Android.Net.Uri.Parse(intent.GetStringExtra("DS")));
                // Start waits for Prepared because PrepareAsync returns before the stream is
                // ready.
                player.Prepared += (sender, args) => player.Start();
                player.PrepareAsync();
            }
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// StopService delivers no STOP command, so playback ends here.
        /// </summary>
        public override void OnDestroy()
        {
            ReleasePlayer();
            base.OnDestroy();
        }

        public override IBinder OnBind(Intent intent)
        {
            // Returning null means no client can bind, so the service is driven only by start and
            // stop.
            return null;
        }

        private void ReleasePlayer()
        {
            if (player != null)
            {
                player.Stop();
                player.Release();
                player = null;
            }
        }
    }
}
