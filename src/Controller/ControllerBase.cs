/*
 * Base for controllers that raises PropertyChanged for a given property name; the empty default
 * name conventionally means all properties changed.
 */
using System.ComponentModel;

namespace Print_IxvaRel.Controller
{
    public class ControllerBase : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        internal void PropriedadeAlterada(string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
