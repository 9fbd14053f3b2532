/*
 * Blazor component that shows an edit button, and when it is clicked, a modal with a Telerik
 * rich-text editor bound to Text. Edits go into the component's own Text. Save passes the text to
 * OnSaveCallback and hides the modal, while Close hides it without a callback. When Required is
 * set, an empty text shows an error notification instead of saving.
 */
using System.Linq.Expressions;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Site;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Shared.Grid
{
    public class RichTextEditCell : ComponentBase
    {
        #region Parameters

        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public string Text { get; set; }
        [Parameter]
        public bool Required { get; set; }
        [Parameter]
        public EventCallback<string> OnSaveCallback { get; set; }


        #endregion

        #region Properties

        /// <summary>
        /// Set by the reference capture in the footer, so it stays null until the modal has
        /// rendered at least once.
        /// </summary>
        private TelerikNotification NotificationComponent { get; set; }
        private bool Visible { get; set; }

        #endregion

        [Inject]
        IStringLocalizer<RichTextEditCell> Localizer { get; set; }

        #region Handle Events

        private void NoText()
        {
            // CloseAfter 0 keeps the notification open until the user dismisses it.
            NotificationComponent.Show(new NotificationModel
            {
                Text = "No text",
                ThemeColor = "error",
                CloseAfter = 0
            });
        }

        private async Task SaveText()
        {
            // When Required is set, null or empty text stops here. Otherwise both paths await the
            // callback first and hide the modal only after it completes.
            if (Required)
            {
                if (string.IsNullOrEmpty(Text))
                {
                    NoText();
                    return;
                }
                else
                {
                    await OnSaveCallback.InvokeAsync(Text);
                    Visible = false;
                    return;
                }
            }
            await OnSaveCallback.InvokeAsync(Text);
            Visible = false;


        }
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Visible)
            {
                builder.OpenComponent<Modal>(0);
                builder.AddAttribute(1, "Body", (RenderFragment)(body =>
                {
                    body.OpenComponent<TelerikEditor>(2);
                    body.AddAttribute(3, "Height", "700px");
                    body.AddAttribute(4, "Value", Text);
                    // Value, ValueChanged and ValueExpression together are the manual form of
                    // two-way binding, so each edit writes straight into Text.
                    body.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Text = value));
                    body.AddAttribute(6, "ValueExpression", (Expression<Func<string>>)(() => Text));
                    body.CloseComponent();
                }));
                builder.AddAttribute(7, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<TelerikNotification>(8);
                    // Stores the rendered notification instance so that NoText can call Show on
                    // it.
                    footer.AddComponentReferenceCapture(9, component => NotificationComponent = (TelerikNotification)component);
                    footer.CloseComponent();

                    footer.OpenComponent<TelerikButton>(10);
                    footer.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveText));
                    footer.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, Localizer["Save"].Value)));
                    footer.CloseComponent();

                    footer.OpenComponent<TelerikButton>(14);
                    footer.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Visible = false));
                    footer.AddAttribute(16, "ThemeColor", "primary");
                    footer.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, Localizer["Close"].Value)));
                    footer.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<TelerikButton>(19);
            // The button is bg-info while Text is null and bg-secondary otherwise, so an empty
            // string already counts as having text.
            builder.AddAttribute(20, "Class", Text == null ? "bg-info" : "bg-secondary");
            // Only sets Visible. The event callback then triggers a re-render, which emits the
            // modal.
            builder.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => Visible = true));
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, Localizer["Edit text"].Value)));
            builder.CloseComponent();
        }
    }
}
