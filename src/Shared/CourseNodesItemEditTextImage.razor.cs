/*
 * Code-behind for a modal image picker used by the course text editor. It shows and hides the
 * modal by setting a CSS class and an inline style. Image selection, URL, alt text and height are
 * handled by an injected view model, and the results are copied back into the component's own
 * fields. When a course id is present, the view model is initialized once and then set up again on
 * each parameter set.
 */
#nullable disable
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using BelraNo.Client.ViewModels.Interfaces;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using APIServices.Interfaces;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Shared;

public partial class CourseNodesItemEditTextImage
{
  [Parameter]
  public string title { get; set; }
  [Parameter]
  public string size { get; set; }
  [Parameter]
  public string classname { get; set; }
  [Parameter] public Action onClose { get; set; }
  [Parameter] public Action onImageAdd { get; set; }
  [Parameter] public string courseId { get; set; }
  
  private TelerikNotification NotificationToast { get; set; } = null!;
  
  public CourseBlobPathDto selectedImage;
  public bool selected = false;

  [Inject] private ITextImageEditViewModel TextImageEditVM { get; set; } = null!;
  [Inject] private IBlobStorageApi IBlobStorageApi { get; set; } = null!;
  [Inject] private ICourseApi ICourseApi { get; set; } = null!;

  private List<CourseBlobPathDto> blobPathDtos = new();
  [Inject] private IStringLocalizer<CourseNodesItemEditTextImage> Localizer { get; set; } = null!;
  private string show = "";
  private string inLineStyle = "";
  public string imageUrl;
  public string imageAlt;
  public string imageHeight;
  /// <summary>
  /// Each setter keeps the value the view model returns, not the raw input, so the view model
  /// decides what is stored.
  /// </summary>
  private void setImageUrl(string s) { imageUrl = TextImageEditVM.setImageUrl(s); }
  private void setImageAlt(string s) { imageAlt = TextImageEditVM.setImageAlt(s); }
  private void setImageHeight(string s) { imageHeight = TextImageEditVM.setImageHeight(s); }


  public void handleSelect(CourseBlobPathDto blob)
  {
    TextImageEditVM.handleSelect(blob);
    // The URL is read back from the view model after selection, because the view model derives it
    // from the chosen blob.
    imageUrl = TextImageEditVM.imageUrl;
  }

  public void openModal()
  {
    imageUrl = "";
    // The "show" class together with the display:block style makes the modal visible; closeModal
    // clears both.
    show = "show";
    inLineStyle = "display: block; padding-right: 16px;";
    TextImageEditVM.userMessage = "";
    StateHasChanged();
  }

  public void closeModal()
  {
    show = "";
    inLineStyle = "";
    // Resetting the view model's URL, selection flag and message means the next opening starts
    // with no image chosen.
    TextImageEditVM.imageUrl = "";
    TextImageEditVM.selected = false;
    TextImageEditVM.userMessage = "";
    InvokeCloseMethod();
  }

  private void InvokeCloseMethod()
  {
    // If no handler is assigned, closing does nothing more.
    onClose?.Invoke();
  }

  protected override async Task OnInitializedAsync()
  {
    if (courseId != null)
    {
      try
      {
        await TextImageEditVM.InitializeViewModel(title, size, classname, onClose, onImageAdd, courseId);
      }
      catch (AccessTokenNotAvailableException exception)
      {
        // A missing access token sends the user through the sign-in redirect instead of failing.
        exception.Redirect();
      }
    }

    // This runs after initialization, so OnParametersSet passes the localized medium size until a
    // new size parameter arrives.
    size = Localizer["medium"];
    await base.OnInitializedAsync();
  }

  protected override void OnParametersSet()
  {
    if (courseId != null)
    {
      TextImageEditVM.SetUpViewModel(title, size, classname, onClose, onImageAdd, courseId);
    }

    base.OnParametersSet();
  }
}
