/*
 * Lets the user pick an image file, crop it in a Cropper.Blazor component and confirm. The crop is
 * exported as a PNG data URL, which goes to the parent through the Upload callback. The cropper's
 * live preview is drawn into a div that the options point to by CSS selector.
 */
using Blazored.LocalStorage;
using Cropper.Blazor.Extensions;
using Cropper.Blazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.ViewModels.Interfaces;
using System;
using System.Threading.Tasks;
using Telerik.Blazor.Components;
using static System.Net.Mime.MediaTypeNames;

namespace BelraNo.Client.Shared.Site;

[Layout(typeof(MainLayout))]
public class UploadImage : ComponentBase
{
    [Parameter]
    public EventCallback<string> Upload { get; set; }
    /// <summary>
    /// Set by the reference capture during rendering and used by the confirm handler to export the
    /// crop.
    /// </summary>
    private Cropper.Blazor.Components.CropperComponent cropperComponent;
    Options Options = new Options()
    {
        Preview = ".img-example-preview",

    };

    string croppedDataURL;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Raw markup is not processed by Blazor, so the OnChange attribute goes to the browser as
        // an inline script handler rather than binding to a C# method.
        builder.AddMarkupContent(0, "<input type=\"file\" id=\"fileInput\" class=\"form-control\" OnChange=\"LoadImage(event)\" accept=\".jpg,.jpeg,.png,.gif\">\r\n<br>\r\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "img-container");
        builder.OpenComponent<Cropper.Blazor.Components.CropperComponent>(3);
        builder.AddAttribute(4, "id", "image-preview");
        builder.AddAttribute(5, "Class", "cropper-example");
        builder.AddAttribute(6, "Options", Options);
        builder.AddComponentReferenceCapture(7, component => cropperComponent = (Cropper.Blazor.Components.CropperComponent)component);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n<div class=\"img-example-preview\"></div>\r\n\r\n");
        builder.OpenComponent<TelerikButton>(9);
        builder.AddAttribute(10, "Class", "btn btn-secondary");
        builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GetCroppedCanvasDataURLAsync));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(13, "Confirm")));
        builder.CloseComponent();
    }

    public async Task GetCroppedCanvasDataURLAsync()
    {
        // Caps the exported canvas at 4096 pixels in both width and height.
        var maxSize = 4096;
        var options = new GetCroppedCanvasOptions
        {
            MaxHeight = maxSize,
            MaxWidth = maxSize,
            ImageSmoothingQuality = ImageSmoothingQuality.High.ToEnumString(),
        };

        try
        {
            // The data URL is stored in croppedDataURL and also passed to the parent through
            // Upload; any failure here is caught below and nothing is sent.
            croppedDataURL = await cropperComponent.GetCroppedCanvasDataURLAsync(options, "image/png");
            await Upload.InvokeAsync(croppedDataURL);
        }
        catch
        {
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The reference capture in BuildRenderTree overwrites this field with the rendered cropper
        // once the component has rendered.
        cropperComponent = new Cropper.Blazor.Components.CropperComponent();
    }
}
