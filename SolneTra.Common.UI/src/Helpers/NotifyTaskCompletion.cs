/*
 * Wraps a Task<TResult> so WPF bindings can watch it. Every property reads straight from the task,
 * and PropertyChanged is raised for the properties that changed once the task finishes. Status and
 * the completion flags are always notified. After that, only the group that matches the outcome is
 * notified: cancellation, fault details, or success and result.
 */
namespace SolneTra.Common.UI.Helpers
{
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;

    public  class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        public NotifyTaskCompletion(Task<TResult> task)
        {
            Task = task;
            // A task that has already finished gets no watcher and raises no events; bindings
            // simply read its final values.
            if (!task.IsCompleted)
            {
                // The returned task is not awaited, so the constructor returns at once while the
                // watch continues.
                WatchTaskAsync(task);
            }
        }
        private async Task WatchTaskAsync(Task task)
        {
            try
            {
                // Failures are exposed through IsFaulted, Exception and ErrorMessage rather than
                // thrown, so they are swallowed here.
                await task;
            }
            catch
            {
                // ignored
            }

            // Copying the handler means a subscriber removed after the null check cannot cause a
            // null call.
            var propertyChanged = PropertyChanged;
            if (propertyChanged == null)
            {
                return;
            }

            propertyChanged(this, new PropertyChangedEventArgs(nameof(Status)));
            propertyChanged(this, new PropertyChangedEventArgs(nameof(IsCompleted)));
            propertyChanged(this, new PropertyChangedEventArgs(nameof(IsNotCompleted)));
            if (task.IsCanceled)
            {
                propertyChanged(this, new PropertyChangedEventArgs(nameof(IsCanceled)));
            }
            else if (task.IsFaulted)
            {
                propertyChanged(this, new PropertyChangedEventArgs(nameof(IsFaulted)));
                propertyChanged(this, new PropertyChangedEventArgs(nameof(Exception)));
                propertyChanged(this, new PropertyChangedEventArgs(nameof(InnerException)));
                propertyChanged(this, new PropertyChangedEventArgs(nameof(ErrorMessage)));
            }
            else
            {
                propertyChanged(this, new PropertyChangedEventArgs(nameof(IsSuccessfullyCompleted)));
                propertyChanged(this, new PropertyChangedEventArgs(nameof(Result)));
            }
        }

        public Task<TResult> Task { get; private set; }
        /// <summary>
        /// Returns default(TResult) until the task has run to completion, so reading it never
        /// blocks or throws.
        /// </summary>
        public TResult Result =>
            Task.Status == TaskStatus.RanToCompletion ?
            Task.Result : default(TResult);
        public TaskStatus Status => Task.Status;
        public bool IsCompleted => Task.IsCompleted;
        public bool IsNotCompleted => !Task.IsCompleted;
        public bool IsSuccessfullyCompleted =>
            Task.Status == TaskStatus.RanToCompletion;
        public bool IsCanceled => Task.IsCanceled;
        public bool IsFaulted => Task.IsFaulted;
        public AggregateException Exception => Task.Exception;
        public Exception InnerException => Exception?.InnerException;
        public string ErrorMessage => InnerException?.Message;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
