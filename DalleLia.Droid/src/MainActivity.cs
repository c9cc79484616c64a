/*
 * Starts the app on Android: it initialises Xamarin.Essentials and then Xamarin.Forms, and hands a
 * new App to the Forms activity.
 */
using Android.App;
using Android.OS;

namespace DalleLia.Droid
{
    [Activity(Label = "DalleLia", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Forms.Init has to run before LoadApplication, because App's constructor builds pages
            // that need the platform services Init installs.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
