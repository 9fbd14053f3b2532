/*
 * Code-behind for a Blazor component that hands its course-navigation parameters and callbacks to
 * an injected view model, and lets callers pass a changed node on to it. The view model gets the
 * same set of values at first initialization and again after each parameter update, so it works
 * with the latest course contents and current node.
 */
using APIServices.Interfaces;
using APIServices.Models;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using BelraNo.Client.ViewModels.Interfaces;
using BelraNo.Client.Shared.Classes;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.SvgIcons;

namespace BelraNo.Client.Shared;

public partial class CourseNavTreeSmallEdit : ComponentBase
{
    [Inject] private INavTreeSmallEditViewModel NavTreeSmallEditVM { get; set; }
    
    [Inject] private IMapper mapper { get; set; }
    
    [Inject] private ICourseNodeApi _courseNodeApi { get; set; }
    
    [Inject] private IStringLocalizer<CourseNavTreeSmallEdit> Localizer {get; set;}
    [Inject] private IJSRuntime JsRuntime {get; set;}

    [Parameter] public Action<int> navigateToNode { get; set; }
    [Parameter] public Dictionary<int, CourseNodeDto> CourseContents { get; set; }
    [Parameter] public string CourseId { get; set; }
    [Parameter] public int CurrentNodeId { get; set; }
    [Parameter] public string Error { get; set; }
    /// <summary>
    /// Pairs with CourseContents for two-way binding by the parent; it is handed to the view model
    /// rather than invoked here.
    /// </summary>
    [Parameter] public EventCallback<Dictionary<int, CourseNodeDto>> CourseContentsChanged { get; set; }
    [Parameter] public EventCallback OnToggleNavNodesMenuButton { get; set; }
    
    [Parameter] public EventCallback<(string Message, string Title)> ShowNotificationToast { get; set; }
    
    protected override async Task OnInitializedAsync()
    {
        // On first render this runs before OnParametersSetAsync, so the view model receives
        // InitializeViewModel and then ParametersSetViewModel with identical arguments.
        await NavTreeSmallEditVM.InitializeViewModel( CurrentNodeId, CourseContents, CourseId, navigateToNode, OnToggleNavNodesMenuButton,ShowNotificationToast, CourseContentsChanged);
    }
    
    protected override async Task OnParametersSetAsync()
    {
        await NavTreeSmallEditVM.ParametersSetViewModel(CurrentNodeId, CourseContents, CourseId, navigateToNode, OnToggleNavNodesMenuButton,ShowNotificationToast, CourseContentsChanged);
        await base.OnParametersSetAsync();
    }

    public void ChangeNode(CourseNodeDto changedNode)
    {
        // The node is passed unchanged to the view model.
        NavTreeSmallEditVM.changeNode(changedNode);
    }

    /// <summary>
    /// Holds a TextAmount value together with its display text.
    /// </summary>
    public class TextAmountItem
    {
        public TextAmount Value {get; set;}
        public string Text {get; set;}
    }

}
