/*
 * Hands playback requests from shared Xamarin.Forms code to StreamingBackgroundService: Play
 * starts it with a PLAY action and the source, Stop stops it.
 */
using Android.Content;
using Android.Net;
using DalleLia.Droid;
using DalleLia;
using Android.App;
using DalleLia.Services;

[assembly: Xamarin.Forms.Dependency(typeof(StreamingService))]
namespace DalleLia.Droid
{
    public class StreamingService : IStreaming
    {
        public void Play(string dataSource)
        {
            Intent intent = new Intent(Application.Context, typeof(StreamingBackgroundService));
            intent.SetAction("com.xamarin.action.PLAY");
            // The source is sent as the "DS" string extra.
            intent.PutExtra("DS", dataSource);
            Application.Context.StartService(intent);
        }

        public void Stop()
        {
            Intent intent = new Intent(Application.Context, typeof(StreamingBackgroundService));
            intent.SetAction("com.xamarin.action.STOP");
            // StopService stops the service without delivering this intent, so the STOP action is
            // not handled here.
            Application.Context.StopService(intent);
        }
    }
}
