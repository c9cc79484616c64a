/*
 * View model that passes play and stop to whichever IStreaming the platform registered. It then
 * flips two bound flags so that only one of the play and stop buttons shows, starting with play
 * shown. Each setter raises PropertyChanged under its own property name through CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DalleLia.Services;
using Xamarin.Forms;

namespace DalleLia
{
    /// <summary>
    /// Plays and stops the stream through the platform's IStreaming, and shows the play or the
    /// stop button.
    /// </summary>
    public class StreamingViewModel : INotifyPropertyChanged
    {
        private bool displayPlay = true;
        private bool displayPauseStop;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool DisplayPlay
        {
            get => displayPlay;
            set { displayPlay = value; OnPropertyChanged(); }
        }

        public bool DisplayPauseStop
        {
            get => displayPauseStop;
            set { displayPauseStop = value; OnPropertyChanged(); }
        }

        public void Play(string dataSource)
        {
            // DependencyService.Get gives null when no IStreaming is registered, so this call
            // throws and neither flag changes.
            DependencyService.Get<IStreaming>().Play(dataSource);
            DisplayPlay = false;
            DisplayPauseStop = true;
        }

        public void Stop()
        {
            DependencyService.Get<IStreaming>().Stop();
            DisplayPlay = true;
            DisplayPauseStop = false;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
