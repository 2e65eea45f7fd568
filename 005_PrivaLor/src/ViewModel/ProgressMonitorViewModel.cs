/*
 * Exposes a title, a note, a progress count and its maximum for binding, raising PropertyChanged
 * on every assignment, even when the value is unchanged. Nothing ties Progress to ProgressMaximum
 * or keeps it in range, so callers set both and keep Progress between zero and the maximum.
 */
using System;
using System.ComponentModel;

namespace PrivaLor.ViewModel
{
    public class ProgressMonitorViewModel  : INotifyPropertyChanged
    {
        private string title;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Title"));
            }
        }

        private string note;

        public string Note
        {
            get { return note; }
            set
            {
                note = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Note"));
            }
        }

        private int progress;
        /// <summary>
        /// A plain int with no clamping. For example, with ProgressMaximum 200, a Progress of 50
        /// fills a bound bar by a quarter.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Progress"));
            }
        }

        private int progressMaximum;
        public int ProgressMaximum
        {
            get { return progressMaximum; }
            set
            {
                progressMaximum = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ProgressMaximum"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is attached. It is public, so other code can raise a
        /// change for any property name.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        public ProgressMonitorViewModel()
        {
        }
    }
}
