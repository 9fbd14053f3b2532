/*
 * Renders a collapsible chat panel in which the user types a question, sends it to the injected
 * chat bot view model and sees the conversation so far. The render tree switches between a single
 * "Ask a question" button and the full panel according to two flags that ToggleVisibility flips
 * together. Asking appends the user's text and then the returned answer to an in-memory history
 * that the answer area lists in order. The question and answer are then stored through the view
 * model, along with the user, group, course, node and content ids received as parameters.
 */
using BelraNo.Client.Shared.Classes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelraNo.Client.Shared
{
    public class ChatBot : ComponentBase
    {
        /// <summary>
        /// Shared by all three buttons so they look the same.
        /// </summary>
        private const string GreenButtonStyle = "text-align: center; border: none; color: #212529; font-size: 16px; font-family: Poppins; font-weight: 400; line-height: 24px; word-wrap: break-word; width: 181px; height: 40px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; background: #2ADB79; border-radius: 20px; justify-content: center; align-items: center; gap: 16px; display: inline-flex";

        [Parameter]
        public int UserId { get; set; }
        [Parameter]
        public int GroupId { get; set; }
        [Parameter]
        public int CourseId { get; set; }
        [Parameter]
        public int NodeId { get; set; }
        [Parameter]
        public int ContentId { get; set; }
        [Parameter]
        public int CurrentVariant { get; set; }

        [Inject]
        private ViewModels.Interfaces.IChatBotViewModel ChatBotViewModel { get; set; } = null!;

        private string Query { get; set; } = null!;
        /// <summary>
        /// Starts opposite to IsChatVisible; ToggleVisibility flips both, so exactly one of the two
        /// buttons is ever shown.
        /// </summary>
        private bool IsButtonVisible { get; set; } = true;
        private bool IsChatVisible { get; set; } = false;
        /// <summary>
        /// Lives only as long as this component instance; nothing reloads earlier messages. Entries
        /// are rendered in the order added, so each question is followed by its answer.
        /// </summary>
        private List<ChatMessage> ChatHistory { get; set; } = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers must be fixed literals, because the diff matches frames by them
            // between renders. Computing them would make the renderer rebuild or mismatch
            // elements.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-2");

            if (IsButtonVisible)
            {
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleVisibility));
                builder.AddAttribute(4, "style", GreenButtonStyle);
                builder.AddContent(5, "Ask a question");
                builder.CloseElement();
            }

            // Replaces the "Ask a question" button, which is hidden whenever this panel is
            // visible.
            if (IsChatVisible)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "style", "width: 100%; height: 100%; min-height: 50px; min-width: 200px; flex-direction: column; justify-content: flex-start; align-items: flex-start; gap: 16px; display: inline-flex");

                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleVisibility));
                builder.AddAttribute(10, "style", GreenButtonStyle);
                builder.AddContent(11, "Hide chat bot");
                builder.CloseElement();
                // Markup content like this only adds whitespace between elements and has no effect
                // on behaviour.
                builder.AddMarkupContent(12, "\r\n            ");

                // Question area
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "style", "width: 100%; height: 68px; flex-direction: column; justify-content: flex-start; align-items: flex-start; gap: 8px; display: flex");
                builder.AddMarkupContent(15, "<div style=\"align-self: stretch; color: #212529; font-size: 15px; font-family: Poppins; font-weight: 400; line-height: 20px; word-wrap: break-word\">Question</div>\r\n                ");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "style", "align-self: stretch; justify-content: flex-start; align-items: center; gap: 8px; display: inline-flex");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "style", "flex: 1 1 0; height: 40px; justify-content: flex-end; align-items: center; gap: 8px; display: flex");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "style", "flex: 1 1 0; height: 40px; padding-left: 16px; padding-right: 16px; padding-top: 10px; padding-bottom: 10px; border-radius: 20px; border: 1px #636668 solid; justify-content: flex-start; align-items: center; gap: 10px; display: flex");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "style", "width: 100%; text-align: center; color: #636668; font-size: 16px; font-family: Didact Gothic; font-weight: 400; line-height: 24px; word-wrap: break-word");
                builder.OpenElement(24, "input");
                builder.AddAttribute(25, "style", "border: none; width: 100%;");
                // Two-way binding: value shows Query, and onchange writes the input text back to
                // Query. Because it listens to onchange and not oninput, Query updates when the
                // field loses focus or Enter is pressed, not on every keystroke.
                builder.AddAttribute(26, "value", BindConverter.FormatValue(Query));
                builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, value => Query = value, Query));
                // Tells the renderer that the onchange handler updates "value", so the text in the
                // DOM is not overwritten while the user edits it.
                builder.SetUpdatesAttributeName("value");
                // Closes the input and its three wrapping divs, so the "Ask a bot" button sits
                // beside the field inside the div opened at 16.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n                    ");
                builder.OpenElement(29, "button");
                // The handler returns a Task, so Blazor re-renders once when the handler first
                // awaits and again when it finishes. The "Me" message therefore appears before the
                // answer arrives.
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAskBot));
                builder.AddAttribute(31, "style", GreenButtonStyle);
                builder.AddContent(32, "Ask a bot");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(33, "\r\n            ");

                // Answer area
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "style", "align-self: stretch; height: 400px; flex-direction: column; justify-content: flex-start; align-items: flex-start; gap: 8px; display: flex;");
                builder.AddMarkupContent(36, "<div style=\"align-self: stretch; color: #212529; font-size: 15px; font-family: Poppins; font-weight: 400; line-height: 20px; word-wrap: break-word\">Answer</div>\r\n                ");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "style", "align-self: stretch; height: 400px; padding-left: 16px; padding-right: 16px; padding-top: 10px; padding-bottom: 10px; background: white; border-radius: 16px; border: 1px #636668 solid; justify-content: space-between; align-items: flex-start; display: inline-flex; overflow: scroll;");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "style", "color: #636668; font-size: 16px; font-family: Didact Gothic; font-weight: 400; line-height: 24px; word-wrap: break-word;");

                // Every pass reuses sequence numbers 41 to 53. The diff treats each message block
                // as the same frame shape and compares messages by position.
                foreach (var chatMessage in ChatHistory)
                {
                    builder.OpenElement(41, "div");

                    builder.OpenElement(42, "p");
                    builder.AddAttribute(43, "class", "mb-0");
                    builder.OpenElement(44, "span");
                    builder.AddAttribute(45, "style", "white-space: pre-line");
                    builder.OpenElement(46, "b");
                    builder.AddContent(47, chatMessage.Sender);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(48, "\r\n                                ");

                    builder.OpenElement(49, "p");
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "style", "white-space: pre-line");
                    builder.AddContent(52, chatMessage.Content);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    // The empty clear: both div after each message ends any float before the next
                    // message block.
                    builder.AddMarkupContent(53, "\r\n                            <div style=\"display: block; clear: both;\"></div>");
                }

                builder.CloseElement();
                // Decorative grey bar placed beside the message column by the space-between layout
                // of the div opened at 37.
                builder.AddMarkupContent(54, "\r\n                    <div style=\"width: 8px; height: 48px; background: #D7D7D7; border-radius: 100px\"></div>");
                builder.CloseElement();
                builder.CloseElement();

                // Closes the panel div opened at 50; the next CloseElement closes the outer mt-2
                // div, which is always rendered.
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await Task.CompletedTask;
        }
        private async Task HandleAskBot()
        {
            // Snapshot taken before the await, because onchange can change Query while the answer
            // is pending. The stored record must hold the question that was actually asked.
            string question = Query;
            ChatHistory.Add(new ChatMessage { Content = Query, Sender = "Me" });
            // Receives the course and current variant along with the text; the history entry is
            // added only after this call completes, and an exception here skips both the answer
            // entry and the save.
            string content = await ChatBotViewModel.GetAnswerFromSemanticKernel(CourseId, CurrentVariant, Query);
            ChatHistory.Add(new ChatMessage { Content = content, Sender = "Bot" });
            
            // Runs only after the answer is in ChatHistory, so a failure while storing leaves the
            // visible conversation intact.
            await ChatBotViewModel.AddUserChatBotQuestion(new Marvin.Models.InputModels.ChatBotQuestionInputModel
            {
                UserId = UserId,
                GroupId = GroupId,
                CourseId = CourseId,
                CourseNodeId = NodeId,
                CourseContentItemId = ContentId,
                StudentQuestion = question,
                ChatBotAnswer = content
            });
        }

        private void ToggleVisibility()
        {
            IsButtonVisible = !IsButtonVisible;
            IsChatVisible = !IsChatVisible;
        }
    }
}
