/*
 * Read-only counterpart of the edit cell: a button opens a modal that shows Text as HTML, with a
 * single Close button. Visible is the only state, and the two button callbacks toggle it.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BelraNo.Client.Shared.Site;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Shared.Grid
{
    public class RichTextViewCell : ComponentBase
    {
        #region Parameters

        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public string Text { get; set; }


        #endregion

        #region Properties
        private bool Visible { get; set; }
        #endregion

        /// <summary>
        /// Uses the RichTextEditCell resource set, so the labels are looked up there rather than
        /// under this class.
        /// </summary>
        [Inject]
        IStringLocalizer<RichTextEditCell> Localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Visible)
            {
                builder.OpenComponent<Modal>(0);
                // Casting to MarkupString makes Blazor insert Text as HTML without encoding it.
                builder.AddAttribute(1, "Body", (RenderFragment)(body => body.AddContent(2, (MarkupString)Text)));
                builder.AddAttribute(3, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<TelerikButton>(4);
                    footer.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Visible = false));
                    footer.AddAttribute(6, "ThemeColor", "primary");
                    footer.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, Localizer["Close"].Value)));
                    footer.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<TelerikButton>(9);
            // bg-info marks a null Text, and bg-secondary any other value.
            builder.AddAttribute(10, "Class", Text == null ? "bg-info" : "bg-secondary");
            // Setting Visible through the event callback re-renders the component, which then
            // emits the modal before the button.
            builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => Visible = true));
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, Localizer["View text"].Value)));
            builder.CloseComponent();
        }

    }
}
