// Stand-in for the coop framework's weak delegate: a subscriber's method that does not keep its
// object alive.
using System.Reflection;

namespace Common.Messaging
{
    public sealed class WeakDelegate
    {
        private readonly WeakReference _target;

        public WeakDelegate(Delegate handler)
        {
            Method = handler.Method;
            _target = handler.Target == null ? null : new WeakReference(handler.Target);
        }

        public MethodInfo Method { get; }

        // A static method is always alive; an instance method while its object is.
        public bool IsAlive => _target == null || _target.IsAlive;

        // Whether this is the given subscriber's method on its object.
        public bool Is(Delegate handler) => Method == handler.Method && _target?.Target == handler.Target;

        public object Invoke(object[] args)
        {
            var target = _target?.Target;
            if (_target != null && target == null)
                return null;
            return Method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
