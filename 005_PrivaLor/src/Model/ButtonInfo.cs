/*
 * Holds three text values for a bound item and raises PropertyChanged with the property's name
 * whenever one is set, so any binding listening on it refreshes.
 */
using System.ComponentModel;

namespace PrivaLor.Model
{
    public class ButtonInfo:INotifyPropertyChanged
    {
        private string id;
        private string build;
        private string room;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached, which avoids a NullReferenceException
        /// when nothing has subscribed.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        public string ID
        {
            get
            {
                return id;
            }
            set
            {
                // The event fires on every set, even when the new value equals the old one.
                id = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ID"));
            }
        }

        public string Build
        {
            get
            {
                return build;
            }
            set
            {
                build = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Build"));
            }
        }

        public string Room
        {
            get
            {
                return room;
            }
            set
            {
                room = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Room"));
            }
        }
    }
}
