/*
 * Counts up whole seconds from the moment the component initializes and shows the total as a
 * TimeSpan. A Recurop RecurringOperation, started through the injected manager, calls
 * IncrementTimer every second, and each tick re-renders. When the operation reports Finished, the
 * counter resets to zero. Dispose cancels the operation.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Recurop;

namespace BelraNo.Client.Shared
{
    public class Stopwatch : ComponentBase, IDisposable
    {
        private RecurringOperation? _timerOperation;
        private TimeSpan _displayTime;
        /// <summary>
        /// Counter is the source of truth and _displayTime is derived from it: 75 shows as
        /// 00:01:15.
        /// </summary>
        private int _elapsedSeconds;

        [Parameter]
        public Webcam parentComp { get; set; }

        [Inject]
        private RecurringOperationsManager Recurop { get; set; }

        private bool _timerVisible = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pe-none mx-2");
            // Hiding uses visibility, so the element keeps its space in the layout.
            builder.AddAttribute(2, "style", "visibility: " + (_timerVisible ? "visible" : "hidden"));
            builder.AddContent(3, _displayTime);
            builder.CloseElement();
        }

        /// <summary>
        /// Handlers are attached before StartTimer so the first status change and any fault are
        /// seen.
        /// </summary>
        protected override void OnInitialized()
        {
            _timerOperation = new RecurringOperation("timer");
            _timerOperation.Operation = IncrementTimer;
            _timerOperation.StatusChanged += TimerOperationStatusChanged;
            _timerOperation.OperationFaulted += LogError;
            StartTimer();
        }

        private void StartTimer()
        {
            Recurop.StartRecurring(_timerOperation!, TimeSpan.FromSeconds(1));
        }

        private void StopTimer()
        {
            Recurop.CancelRecurring(_timerOperation!);
        }

        private void IncrementTimer()
        {
            _elapsedSeconds++;
            _displayTime = TimeSpan.FromSeconds(_elapsedSeconds);
            // Ticks come from the timer rather than a UI event, so a re-render must be requested
            // explicitly.
            StateHasChanged();
        }

        private void TimerOperationStatusChanged()
        {
            switch (_timerOperation!.Status)
            {
                case RecurringOperationStatus.Defined:
                    break; // This means that the operation is defined, but isn't set to run yet.
                case RecurringOperationStatus.Executing:
                    break; // This means that the Operation is executing.
                case RecurringOperationStatus.Pending:
                    break; // This means that an Operation is pending, ready to run.
                // The reset does not call StateHasChanged, so the zero appears on the next render.
                case RecurringOperationStatus.Finished:
                    _displayTime = TimeSpan.Zero;
                    _elapsedSeconds = 0;
                    break; // This means that an Operation has finished.
            }
        }

        /// <summary>
        /// Faults in the tick are written to the console; the operation object raises this event.
        /// </summary>
        private void LogError(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }

        /// <summary>
        /// Cancelling stops ticks from calling StateHasChanged on a component that has been
        /// removed.
        /// </summary>
        public void Dispose()
        {
            Recurop.CancelRecurring(_timerOperation!);
        }
    }
}
