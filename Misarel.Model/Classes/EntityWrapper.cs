/*
 * Base for wrappers around one entity: equality, hash code and text all come from the wrapped
 * entity, and property-change notifications can be marshalled to a dispatcher's thread.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace Misarel.Model.Classes
{
    public abstract class EntityWrapper<T> : AbstractClass, IEquatable<EntityWrapper<T>>, IEquatable<T>
    {
        protected override void OnPropertyChanged<T1>(Expression<Func<T1>> action)
        {
            // Without a dispatcher the event fires synchronously on the caller's thread; with one
            // it is queued asynchronously, so handlers run later on that dispatcher's thread.
            if (Dispatcher == null)
                base.OnPropertyChanged(action);
            else
                Dispatcher.BeginInvoke(new Action(() => base.OnPropertyChanged(action)));
        }
        
        private Dispatcher _dispatcher;
        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
            set
            {
                _dispatcher = value;
            }
        }

        private T _entity;
        public T Entity
        { 
            get { return _entity; }
            private set { _entity = value; }
        }

        protected EntityWrapper(T entity)
        {
            Entity = entity;
        }

        public bool Equals(EntityWrapper<T> other)
        {
            return other != null && Entity.Equals(other.Entity);
        }

        public bool Equals(T other)
        {
            return other != null && Entity.Equals(other);
        }

        public override int GetHashCode()
        {
            return Entity.GetHashCode();
        }

        public override bool Equals(object other)
        {
            // Only another wrapper can match here; a bare entity passed as object compares false,
            // unlike Equals(T).
            return Equals(other as EntityWrapper<T>);
        }

        public override string ToString()
        {
            return Entity.ToString();
        }
    }
}
