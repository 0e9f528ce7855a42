namespace Misarel.Utils
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;

    /// <summary>
    /// Базовый класс с уведомлением об изменении свойств
    /// </summary>
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызывает PropertyChanged с именем свойства из выражения () =&gt; Property
        /// </summary>
        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> action)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(action.GetPropertyName()));
        }
    }
}
