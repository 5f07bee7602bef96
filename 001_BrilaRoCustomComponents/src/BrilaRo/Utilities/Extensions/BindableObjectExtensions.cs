using System;
using Xamarin.Forms;

namespace BrilaRo.Utilities.Extensions
{
    public static class BindableObjectExtensions
    {
        /// <summary>
        /// Casts the bindable and both values of a property-changed callback, then calls the
        /// action with them.
        /// </summary>
        public static void ChangeBindableProperty<TBindable, TValue>(this BindableObject bindable, object oldValue, object newValue,
            Action<TBindable, TValue, TValue> action) where TBindable : BindableObject
        {
            action((TBindable)bindable, (TValue)oldValue, (TValue)newValue);
        }
    }
}
