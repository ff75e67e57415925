/*
 * Base for view models that notify bindings of property changes: a setter calls
 * RaisePropertyChanged, which wraps the name in event args and passes them to the overridable
 * OnPropertyChanged, which invokes the subscribers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Resto.Front.Api.PellaDex.ViewModels.Abstract
{
    [Serializable]
    public abstract class ModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// The event's backing field is excluded from serialization, so subscribers are not
        /// serialized along with the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called without an argument from a property setter, the compiler supplies that property's
        /// name.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs arg)
        {
            // Copying to a local before the null check means a handler removed by another thread
            // between check and call is not invoked as null.
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, arg);
        }

        private void CheckPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "The property with the propertyName '{0}' doesn't exist.", propertyName));
        }
    }
}
