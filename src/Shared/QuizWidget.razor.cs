/*
 * Shows an intro line and an iframe loading ExternalUrl. After the first render it fetches the
 * current user from UserInfoCache and calls the JavaScript function loadIframe with the user id,
 * display name and NodeId. The iframe has the fixed id popupIframe.
 */
using APIServices.Implementations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace BelraNo.Client.Shared
{
	public class QuizWidget : ComponentBase
	{
		private bool isFrameVisible = false;

		[Inject]
		private IJSRuntime JSRuntime { get; set; }
		[Inject]
		private UserInfoCache userInfoCache { get; set; }

		[Parameter]
		public string ExternalUrl { get; set; }

		[Parameter]
		public int UserId { get; set; }

		[Parameter]
		public string UserName { get; set; }

		[Parameter]
		public int NodeId { get; set; }

		protected override Task OnInitializedAsync()
		{
			return Task.CompletedTask;
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(0, "<p>Feeling amused? Let's try something different and get some bonus points.</p>");
			builder.OpenElement(1, "div");
			builder.AddAttribute(2, "style", "height:600px; width:100%;");
			builder.OpenElement(3, "iframe");
			builder.AddAttribute(4, "id", "popupIframe");
			builder.AddAttribute(5, "src", ExternalUrl);
			builder.AddAttribute(6, "style", "width: 100%; height: 90%;");
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// The name sent comes from the cached user's DisplayName, not from the UserName parameter.
		/// </summary>
		private async Task PassQuestion()
		{
			var student = await userInfoCache.GetUserInfo();

			var message = new ExternalMessage { UserId = UserId, UserName = student.DisplayName, NodeId = NodeId };
			await JSRuntime.InvokeVoidAsync("loadIframe", message);
		}

		/// <summary>
		/// JS interop runs after rendering so the iframe already exists in the DOM. Limiting it to
		/// the first render keeps re-renders from sending the message again.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				await PassQuestion();
			}
		}

		private async Task ToggleFrame()
		{
			if (!isFrameVisible)
			{
				isFrameVisible = true;
				await PassQuestion();
			}
			else
			{
				isFrameVisible = false;
			}
		}

		/// <summary>
		/// Payload passed to loadIframe through JS interop.
		/// </summary>
		public class ExternalMessage
		{
			public int UserId { get; set; }
			public string UserName { get; set; }
			public int NodeId { get; set; }
		}
	}
}
