/*
 * Code-behind for a text-editing component that passes its node, course id, content and change
 * callback into an injected text-edit view model whenever its parameters are set.
 */
#nullable disable
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.Shared;

public partial class CourseNodesItemEditText
{
  [Inject]
  private ITextEditViewModel TextEditVM { get; set; }

  [Parameter] public CourseNodeDto node { get; set; }

  [Parameter] public string courseId { get; set; }
  /// <summary>
  /// The default gives the view model an empty content string when no content is passed.
  /// </summary>
  [Parameter] public ContentDto content { get; set; } = new ContentDto { ContentString = "" };
  
  [Parameter] public EventCallback<ContentDto> contentStringHasChanged { get; set; }

  [Inject] private IStringLocalizer<CourseNodesItemEditText> Localizer { get; set; } = null!;

  protected override void OnParametersSet()
  {
    // This runs on every parameter update, so the view model always holds the latest values.
    TextEditVM.SetViewModelParameters(node, courseId, content, contentStringHasChanged);

    base.OnParametersSet();
  }

}
