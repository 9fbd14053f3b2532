/*
 * Renders a contact page whose form turns a name, subject and message into a mailto link; the
 * component sends nothing itself. Name and subject use two-way InputText binding, so each
 * committed change updates its field and re-renders. The textarea instead reports through its
 * onchange handler into updateTextMessage. Every render rebuilds the link's href from the current
 * field values, percent-encoding each one. The error and confirmText strings appear as plain text,
 * inside the form and after it.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Site;

namespace BelraNo.Client.Pages
{
    [Route("/contactus")]
    public class ContactUs : ComponentBase
    {
        /// <summary>
        /// Displayed in the text-danger label inside the form and also passed to EditForm as its
        /// Model object.
        /// </summary>
        public string error = "";
        private string name = "";
        private string subject = "";
        private string textMessage = "";
        /// <summary>
        /// Rendered in the paragraph that follows the form.
        /// </summary>
        private string confirmText = "";

        [Inject] private IStringLocalizer<ContactUs> Localizer { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-xxl");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row justify-content-center");
            // LanguageButton sits in the centered row ahead of the form column.
            builder.OpenComponent<LanguageButton>(4);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n        ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "m-2 col-sm-12 col-md-10");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row d-flex justify-content-center align-items-center bg-light rounded shadow");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col-sm-12 col-md-8 offset-md-2 col-lg-6 offset-lg-2 p-3");
            builder.OpenComponent<EditForm>(12);
            builder.AddAttribute(13, "Model", (object)error);
            builder.AddAttribute(14, "class", "form-signin");
            builder.AddAttribute(15, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenElement(16, "h1");
                formBuilder.AddContent(17, (string)Localizer["Contact Us"]);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(18, "\r\n                        \r\n                        ");
                formBuilder.OpenComponent<InputText>(19);
                formBuilder.AddAttribute(20, "placeholder", (string)Localizer["Name"]);
                formBuilder.AddAttribute(21, "class", "form-control");
                formBuilder.AddAttribute(22, "id", "name");
                // Value, ValueChanged and ValueExpression together make up the binding InputText
                // needs; InputBase requires ValueExpression to identify the bound field to the
                // EditContext.
                formBuilder.AddAttribute(23, "Value", name);
                formBuilder.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => name = value));
                formBuilder.AddAttribute(25, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => name));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(26, "<br>\r\n                        \r\n                        ");
                formBuilder.OpenComponent<InputText>(27);
                formBuilder.AddAttribute(28, "placeholder", (string)Localizer["Subject"]);
                formBuilder.AddAttribute(29, "class", "form-control");
                formBuilder.AddAttribute(30, "id", "subject");
                formBuilder.AddAttribute(31, "Value", subject);
                formBuilder.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => subject = value));
                formBuilder.AddAttribute(33, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => subject));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(34, "<br>\r\n                        \r\n                        ");
                formBuilder.OpenElement(35, "textarea");
                formBuilder.AddAttribute(36, "class", "form-control");
                formBuilder.AddAttribute(37, "placeholder", (string)Localizer["Please write here"] + "...");
                formBuilder.AddAttribute(38, "rows", "3");
                formBuilder.AddAttribute(39, "value", "");
                // The change event fires when the textarea loses focus after an edit, not on each
                // keystroke, so the link picks up new message text only after the user leaves the
                // field. Because the callback targets this, the component then re-renders and
                // rebuilds the href.
                formBuilder.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, eventArgs => updateTextMessage(eventArgs.Value.ToString())));
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(41, "\r\n                        \r\n                        ");
                formBuilder.OpenElement(42, "label");
                formBuilder.AddAttribute(43, "class", "text-danger");
                formBuilder.AddContent(44, error);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(45, "\r\n                        ");
                formBuilder.OpenElement(46, "a");
                formBuilder.AddAttribute(47, "class", "btn btn-sm btn-dark my-3");
                // Each part is escaped with Uri.EscapeDataString so spaces, ampersands or question
                // marks in user input cannot break the query string. For example, name "x y" and
                // subject "Q&A" give subject=Feedback-x%20y-Q%26A. The ?? "" guards matter because
                // EscapeDataString throws on null.
                formBuilder.AddAttribute(48, "href", "mailto:feedback@contact.example?subject=Feedback-" + Uri.EscapeDataString(name ?? "") + "-" + Uri.EscapeDataString(subject ?? "") + "&body=" + Uri.EscapeDataString(textMessage ?? ""));
                formBuilder.AddContent(49, (string)Localizer["Send Email"]);
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(50, "\r\n                    ");
            builder.OpenElement(51, "p");
            builder.AddContent(52, confirmText);
            builder.CloseElement();
            // These five closes end, in reverse order of opening, the p-3 column, the card row,
            // the md-10 column, the centered row and the container; the count must match the open
            // div elements or the tree is malformed.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Stores the textarea's committed text so the next render's mailto body includes it.
        /// </summary>
        private void updateTextMessage(string newMessage)
        {
            textMessage = newMessage;
        }
    }
}
