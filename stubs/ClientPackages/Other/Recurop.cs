// Stand-in for Recurop: recurring operations run on a timer.
using Microsoft.Extensions.DependencyInjection;

namespace Recurop
{
    public enum RecurringOperationStatus { Defined, Executing, Pending, Finished }

    public class RecurringOperation
    {
        public RecurringOperation(string name) => Name = name;
        public string Name { get; }
        public Action Operation { get; set; }
        public RecurringOperationStatus Status { get; private set; }
        public event Action StatusChanged;
        public event Action<Exception> OperationFaulted;

        internal void SetStatus(RecurringOperationStatus status)
        {
            Status = status;
            StatusChanged?.Invoke();
        }

        internal void Run()
        {
            SetStatus(RecurringOperationStatus.Executing);
            try { Operation?.Invoke(); }
            catch (Exception ex) { OperationFaulted?.Invoke(ex); }
            if (Status == RecurringOperationStatus.Executing) SetStatus(RecurringOperationStatus.Pending);
        }
    }

    public class RecurringOperationsManager
    {
        private readonly Dictionary<RecurringOperation, Timer> timers = new();

        public void StartRecurring(RecurringOperation operation, TimeSpan interval)
        {
            CancelRecurring(operation);
            lock (timers) timers[operation] = new Timer(_ => operation.Run(), null, interval, interval);
            operation.SetStatus(RecurringOperationStatus.Pending);
        }

        public void CancelRecurring(RecurringOperation operation)
        {
            Timer timer;
            lock (timers) { if (operation == null || !timers.Remove(operation, out timer)) return; }
            timer.Dispose();
            operation.SetStatus(RecurringOperationStatus.Finished);
        }
    }

    public static class RecuropServiceCollectionExtensions
    {
        public static IServiceCollection AddRecurop(this IServiceCollection services) => services.AddSingleton<RecurringOperationsManager>();
    }
}
