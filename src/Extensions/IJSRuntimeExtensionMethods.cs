/*
 * Wraps calls to named browser-side script functions as extension methods on IJSRuntime. Five of
 * the methods pass a DotNetObjectReference, so the script can call back into that .NET object, and
 * return nothing once the call completes. GetCurrentElement is the only one that reads a value
 * back, as a string. Each string literal must match a function the page's script exposes, or the
 * awaited call fails at run time.
 */
using Microsoft.JSInterop;

namespace BelraNo.Client.Extensions;

public static class IJSRuntimeExtensionMethods
{
    /// <summary>
    /// Passes inactivityTimeout through unchanged; any unit or range is decided by the script that
    /// receives it.
    /// </summary>
    public static async ValueTask InitializeInactivityTimer<T>(this IJSRuntime JSRuntime, DotNetObjectReference<T> dotNetObjectReference, int inactivityTimeout) where T : class
    {
        await JSRuntime.InvokeVoidAsync("initializeInactivityTimer", dotNetObjectReference, inactivityTimeout);
    }

    public static async ValueTask ActivateWebcamOnUserActivity<T>(this IJSRuntime JSRuntime, DotNetObjectReference<T> dotNetObjectReference) where T : class
    {
        await JSRuntime.InvokeVoidAsync("activateWebcamOnUserActivity", dotNetObjectReference);
    }

    public static async ValueTask StartWebcam<T>(this IJSRuntime JSRuntime, DotNetObjectReference<T> dotNetObjectReference) where T : class
    {
        await JSRuntime.InvokeVoidAsync("startWebcam", dotNetObjectReference);
    }

    public static async ValueTask StopWebcam<T>(this IJSRuntime JSRuntime, DotNetObjectReference<T> dotNetObjectReference) where T : class
    {
        await JSRuntime.InvokeVoidAsync("stopWebcam", dotNetObjectReference);
    }

    /// <summary>
    /// The method name and the script function name differ: OnPageClose invokes "SaveOnClose".
    /// </summary>
    public static async ValueTask OnPageClose<T>(this IJSRuntime JSRuntime, DotNetObjectReference<T> dotNetObjectReference) where T : class
    {
        await JSRuntime.InvokeVoidAsync("SaveOnClose", dotNetObjectReference);
    }

    public static async ValueTask<string> GetCurrentElement(this IJSRuntime JSRuntime)
    {
        return await JSRuntime.InvokeAsync<string>("getCurrentElement");
    }
}
