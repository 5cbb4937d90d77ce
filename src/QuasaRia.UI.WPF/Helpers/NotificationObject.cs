using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace QuasaRia.UI.WPF.Helpers
{
    /// <summary>
    /// Marks a boolean property to be tracked (when true) and allow finding all
    /// of the tracked properties on an object
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TrackChangePropertyAttribute : Attribute
    {
    }

    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes the name from a lambda such as () =&gt; Name, so renaming the property keeps the
        /// notification in step.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> action)
        {
            var propertyName = GetPropertyName(action);
            RaisePropertyChanged(propertyName);
        }

        private static string GetPropertyName<T>(Expression<Func<T>> action)
        {
            // The lambda body must be a member access; anything else throws InvalidCastException
            // here.
            MemberExpression body = (MemberExpression)action.Body;
            return body.Member.Name;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
