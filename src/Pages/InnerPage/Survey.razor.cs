/*
 * Renders an anonymous survey form for the signed-in user. The survey, course, timing and optional
 * group ids come from the route. OnInitializedAsync hands those ids and the authentication state
 * to the survey view model, which loads the questions and answer slots. BuildRenderTree shows a
 * loader until the questions exist, then one SurveyQuestion per question, each bound to the answer
 * at the same index. Both buttons end in the view model's SubmitSurvey, with a flag telling a skip
 * from a real submission.
 */
using APIServices.Interfaces;
using Blazored.LocalStorage;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using System;
using System.Threading.Tasks;

namespace BelraNo.Client.Pages.InnerPage;

/// <summary>
/// The shorter route leaves groupId null, and that null is passed unchanged to InitializeViewModel.
/// </summary>
[Authorize]
[Layout(typeof(PageLayout))]
[Route("/survey/{surveyId}/{courseId}/{when}/{groupId}")]
[Route("/survey/{surveyId}/{courseId}/{when}")]
public class Survey : ComponentBase
{
    [Inject]
    private NavigationManager Navigation { get; set; }
    [Inject]
    private ISurveyViewModel SurveyVM { get; set; }
    [Inject]
    private ISurveyApi SurveyApi { get; set; }
    [Inject]
    private IStringLocalizer<Survey> Localizer { get; set; }

    [CascadingParameter]
    public Task<AuthenticationState>? AuthenticationState { get; set; }
    [Parameter]
    public string surveyId { get; set; }
    [Parameter]
    public string? groupId { get; set; }
    [Parameter]
    public string? courseId {get; set; }
    [Parameter]
    public string? when { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NavBarMain>(0);
        builder.CloseComponent();

        // Returning here keeps the form from being built against a null question list;
        // ComponentBase renders again after OnInitializedAsync finishes.
        if (SurveyVM.SurveyQuestions == null)
        {
            builder.OpenComponent<Loader>(1);
            builder.AddAttribute(2, "LoadingText", Localizer["Loading survey"].Value);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row justify-content-center bg-light rounded");
        builder.OpenComponent<EditForm>(5);
        builder.AddAttribute(6, "Model", SurveyVM.SurveyModel);
        builder.AddAttribute(7, "class", "col-xs-12 col-sm-10 col-md-8 align-self-center d-flex flex-column mt-5");
        // The EditContext argument is not read; the form only wraps the question components around
        // SurveyModel.
        builder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenElement(9, "h3");
            formBuilder.AddAttribute(10, "class", "mt-5");
            formBuilder.AddContent(11, Localizer["Anonymous Survey"].Value);
            formBuilder.CloseElement();

            // SurveyAnswers must hold at least as many entries as SurveyQuestions, because both
            // lists are read at the same index.
            for (int i = 0; i < SurveyVM.SurveyQuestions.Count; i++)
            {
                // The handler below runs after the loop has ended, so it must capture a
                // per-iteration copy. With the loop variable itself, every callback would see i ==
                // Count (for example 5 with five questions) and index past the end.
                var index = i;
                formBuilder.OpenComponent<Shared.Survey.SurveyQuestion>(12);
                formBuilder.AddAttribute(13, "Question", SurveyVM.SurveyQuestions[index]);
                formBuilder.AddAttribute(14, "Answer", SurveyVM.SurveyAnswers[index]);
                formBuilder.AddAttribute(15, "numberQuestion", index + 1);
                // Value and ValueChanged together form a two-way binding on the answer's
                // AnswerText, so edits land directly in the view model's list.
                formBuilder.AddAttribute(16, "Value", SurveyVM.SurveyAnswers[index].AnswerText);
                formBuilder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SurveyVM.SurveyAnswers[index].AnswerText = value));
                // Every question shares sequence number 12, so the index key is what lets the diff
                // keep each component matched to its own question.
                formBuilder.SetKey(index);
                formBuilder.CloseComponent();
            }

            formBuilder.OpenElement(18, "div");
            formBuilder.AddAttribute(19, "class", "col-10 d-flex flex-row align-self-center my-5 justify-content-around");

            formBuilder.OpenElement(20, "button");
            formBuilder.AddAttribute(21, "class", "btn btn-lg btn-dark ");
            // Passing true marks a skip and false a real submission; the view model decides what
            // each one sends.
            formBuilder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SurveyVM.SubmitSurvey(true)));
            formBuilder.AddContent(23, Localizer["Skip"].Value);
            formBuilder.CloseElement();

            formBuilder.OpenElement(25, "button");
            formBuilder.AddAttribute(26, "class", "btn btn-lg btn-secondary ");
            formBuilder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SurveyVM.SubmitSurvey(false)));
            formBuilder.AddContent(28, Localizer["Submit"].Value);
            formBuilder.CloseElement();

            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The cascading authentication task is forwarded unawaited, so the view model can
            // resolve the user itself.
            await SurveyVM.InitializeViewModel(surveyId,groupId,courseId,when,AuthenticationState);
        }
        catch(AccessTokenNotAvailableException exception)
        {
            // Raised when no access token can be obtained; Redirect navigates to the sign-in flow
            // instead of leaving the page stuck on the loader.
            exception.Redirect();
        }
    }

}
