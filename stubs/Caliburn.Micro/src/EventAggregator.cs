// Stand-in for Caliburn.Micro 3's event aggregator (IEventAggregator, EventAggregator, IHandle<T>, the publish extensions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public interface IHandle { }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        /// <summary>Delivers the message to every live subscriber handling its type, inside marshal.</summary>
        void Publish(object message, Action<System.Action> marshal);
    }

    /// <summary>Holds subscribers weakly; a collected subscriber is dropped at the next publish.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<Handler> handlers = new List<Handler>();

        public virtual void Subscribe(object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (handlers)
            {
                if (!handlers.Any(x => x.Target == subscriber))
                    handlers.Add(new Handler(subscriber));
            }
        }

        public virtual void Publish(object message, Action<System.Action> marshal)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            Handler[] toNotify;
            lock (handlers)
            {
                toNotify = handlers.ToArray();
            }
            marshal(() =>
            {
                var dead = toNotify.Where(x => !x.Handle(message)).ToList();
                if (dead.Any())
                    lock (handlers) dead.ForEach(x => handlers.Remove(x));
            });
        }

        private class Handler
        {
            private readonly WeakReference reference;
            private readonly Dictionary<Type, MethodInfo> methods;

            public Handler(object subscriber)
            {
                reference = new WeakReference(subscriber);
                methods = subscriber.GetType().GetInterfaces()
                    .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IHandle<>))
                    .ToDictionary(x => x.GetGenericArguments()[0], x => x.GetMethod("Handle"));
            }

            public object Target => reference.Target;

            /// <summary>False when the subscriber has been collected.</summary>
            public bool Handle(object message)
            {
                var target = reference.Target;
                if (target == null) return false;
                foreach (var pair in methods.Where(x => x.Key.IsInstanceOfType(message)).ToList())
                {
                    try
                    {
                        pair.Value.Invoke(target, new[] { message });
                    }
                    catch (TargetInvocationException ex)
                    {
                        // Rethrows the handler's own exception with its stack trace.
                        // Caliburn.Micro lets the TargetInvocationException wrapper escape
                        // instead.
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }
                return true;
            }
        }
    }

    public static class EventAggregatorExtensions
    {
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message) => eventAggregator.Publish(message, Execute.OnUIThread);

        /// <summary>
        /// Here Execute.BeginOnUIThread runs the delivery before this method returns.
        /// Caliburn.Micro queues it on the dispatcher and returns at once.
        /// </summary>
        public static void BeginPublishOnUIThread(this IEventAggregator eventAggregator, object message) => eventAggregator.Publish(message, Execute.BeginOnUIThread);

        public static Task PublishOnUIThreadAsync(this IEventAggregator eventAggregator, object message)
        {
            Task task = null;
            eventAggregator.Publish(message, action => task = action.OnUIThreadAsync());
            return task ?? Task.FromResult<object>(null);
        }
    }
}
