// Stand-in for Cropper.Blazor: image cropper component (rectangle chosen by dragging, cropped in the browser), options and registration.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Cropper.Blazor.Models;

namespace Cropper.Blazor.Models
{
    public class Options
    {
        public object Preview { get; set; }
    }

    public class GetCroppedCanvasOptions
    {
        public decimal? MaxWidth { get; set; }
        public decimal? MaxHeight { get; set; }
        public string ImageSmoothingQuality { get; set; }
    }

    public enum ImageSmoothingQuality { Low, Medium, High }
}

namespace Cropper.Blazor.Extensions
{
    public static class CropperExtensions
    {
        public static IServiceCollection AddCropper(this IServiceCollection services) => services;

        /// <summary>The canvas name of the quality ("low", "medium", "high").</summary>
        public static string ToEnumString(this ImageSmoothingQuality quality) => quality.ToString().ToLowerInvariant();
    }
}

namespace Cropper.Blazor.Components
{
    /// <summary>
    /// Renders an img that carries the unmatched attributes (e.g. id="image-preview"); page script puts the chosen
    /// file into its src. Dragging on the image selects the area; no selection means the whole image.
    /// </summary>
    public class CropperComponent : ComponentBase, IAsyncDisposable
    {
        [Inject] private IJSRuntime JS { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public Options Options { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        private ElementReference image;
        private IJSObjectReference module;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cropper-container position-relative d-inline-block " + Class);
            builder.AddAttribute(2, "style", "max-width:100%;user-select:none;cursor:crosshair");
            builder.OpenElement(3, "img");
            builder.AddMultipleAttributes(4, Attributes);
            builder.AddAttribute(5, "alt", "");
            builder.AddAttribute(6, "draggable", "false");
            builder.AddAttribute(7, "style", "display:block;max-width:100%");
            builder.AddElementReferenceCapture(8, r => image = r);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender) return;
            module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/ClientPackages/cropper.js");
            await module.InvokeVoidAsync("init", image);
        }

        /// <summary>Data URL (of the given type) of the selected area, scaled down to fit MaxWidth x MaxHeight.</summary>
        public async ValueTask<string> GetCroppedCanvasDataURLAsync(GetCroppedCanvasOptions options, string type)
        {
            if (module == null) throw new InvalidOperationException("The cropper has not been rendered.");
            return await module.InvokeAsync<string>("crop", image, (double?)options?.MaxWidth, (double?)options?.MaxHeight,
                type ?? "image/png", options?.ImageSmoothingQuality ?? "high");
        }

        public async ValueTask DisposeAsync()
        {
            try { if (module != null) await module.DisposeAsync(); } catch (JSDisconnectedException) { }
        }
    }
}
