/*
 * Renders a dialog that is open from its first render because of fixed classes and an inline
 * display:block. The header, body and footer are filled by render fragments from the caller.
 * ModalCancel and ModalOk report false and true through the parent's OnClose callback.
 */
namespace BelraNo.Client.Shared.Site
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;

    public class Modal : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The component holds no open or closed state of its own; it is visible exactly while
            // a parent renders it.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show");
            builder.AddAttribute(2, "style", "display:block;");
            builder.AddAttribute(3, "aria-modal", "true");
            builder.AddAttribute(4, "role", "dialog");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-dialog");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-content");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-header");
            builder.OpenElement(11, "h4");
            builder.AddAttribute(12, "class", "modal-title");
            // A null fragment adds nothing, so the heading is left empty.
            builder.AddContent(13, Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n            ");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "modal-body");
            builder.OpenElement(17, "p");
            // The Body fragment is placed inside a paragraph element.
            builder.AddContent(18, Body);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n            ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "modal-footer");
            builder.AddContent(22, Footer);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter]
        public RenderFragment? Title { get; set; }

        [Parameter]
        public RenderFragment? Body { get; set; }

        [Parameter]
        public RenderFragment? Footer { get; set; }

        /// <summary>
        /// Parent callback that receives true for OK and false for cancel; invoking it when nothing
        /// is bound completes without effect.
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        private Task ModalCancel() => OnClose.InvokeAsync(false);

        private Task ModalOk() => OnClose.InvokeAsync(true);
    }
}
