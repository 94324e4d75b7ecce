/*
 * Gives data objects a shared INotifyPropertyChanged event and two helpers that raise it: one
 * builds the event args from a property name, the other passes prebuilt args.
 */
using System.ComponentModel;

namespace aquaSyncConfiguration.Do {
    public abstract class DoBase : INotifyPropertyChanged {
        #region Protected methods
        #region Override in inherited class
        protected virtual void OnPropertyChanged(string _property) {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(_property));
            }
        }
        #endregion


        protected void OnPropertyChanged(PropertyChangedEventArgs _ea) {
            if (PropertyChanged != null) {
                PropertyChanged(this, _ea);
            }
        }
        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
