/*
 * Base for view models that raises PropertyChanged either by a property name or from a lambda such
 * as () => Title.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MovieMaker.MVVM
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            // The lambda body must be a plain member access; anything else, like a method call,
            // throws InvalidCastException here.
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
