using System.ComponentModel;

namespace Melvitia.GUICompoment.MVVMCommon
{
    /// <summary>
    /// Base of all view models. Setters call OnPropertyChanged from worker threads too; WPF marshals
    /// the change of a scalar property to the UI thread itself.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
