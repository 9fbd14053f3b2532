/*
 * Shows a course's nodes in a pageable, sortable, searchable grid. Each row expands into a nested
 * grid of that node's contents, and each content row expands into a CourseContentView.
 * OnInitialized copies the courseContents values into display rows once, cutting timestamps to the
 * date and counting published variants. The grid binds to that list, so later changes to the
 * parameter are not reflected. BuildRenderTree emits the markup by hand, and AddColumn gives each
 * column its own sequence region so the helper can reuse the same inner numbers.
 */
using APIServices.Models;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;

namespace BelraNo.Client.Shared
{
	public class CourseNodesOverview : ComponentBase
	{
		/// <summary>
		/// Rows built once in OnInitialized and bound as the outer grid's Data.
		/// </summary>
		private List<CourseNodesDisplay> courseNodes = new();

		[Inject]
		private IStringLocalizer<CourseNodesOverview> Localizer { get; set; }

		[Parameter]
		public Dictionary<int, CourseNodeDto> courseContents { get; set; }

		[Parameter]
		public int userId { get; set; }

		[Parameter]
		public int courseId { get; set; }

		protected override void OnInitialized()
		{
			// courseContents and each node's ContentDtos must be non-null or this loop throws;
			// dictionary keys are ignored and row order follows the dictionary's enumeration.
			foreach (var courseNode in courseContents.Values.ToList())
			{
				// The Date plus invariant-culture string round trip keeps only the day, so 14:35
				// on a given day becomes 00:00 that day. NumberOfPublished counts distinct
				// variants among published contents: two published items of variant A and one of B
				// give 2.
				courseNodes.Add(new CourseNodesDisplay()
				{
					CourseNodeId = courseNode.CourseNodeId,
					Title = courseNode.Title,
					ContentDtos = courseNode.ContentDtos,
					CreateTime = DateTime.Parse(courseNode.CreateTime.Date.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
					LastUpdateTime = DateTime.Parse(courseNode.LastUpdateTime.Date.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
					NodeHierarchyId = courseNode.NodeHierarchyId,
					NumberOfPublished = courseNode.ContentDtos.Where(x => x.PublishStatus == PublishStatusValues.Published).Select(x => x.ContentVariant).Distinct().Count()
				});
			}
		}

		/// <summary>
		/// Three nested divs wrap the grid and are closed by the three CloseElement calls after the
		/// grid.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "border-radius bg-light p-3 p-xl-4 p-xxl-5 mb-4 shadow");
			builder.AddMarkupContent(2, "<h1>Overview</h1>");
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "table-responsive");
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "tbl");

			builder.OpenComponent<TelerikGrid<CourseNodesDisplay>>(7);
			builder.AddAttribute(8, "Data", courseNodes);
			builder.AddAttribute(9, "Pageable", true);
			builder.AddAttribute(10, "Sortable", true);
			builder.AddAttribute(11, "Resizable", true);
			builder.AddAttribute(12, "PageSize", 50);
			builder.AddAttribute(13, "FilterMode", GridFilterMode.FilterMenu);
			builder.AddAttribute(14, "Reorderable", true);
			// The spacer pushes the search box to the toolbar's right end; the 200 ms debounce
			// waits for typing to pause before filtering.
			builder.AddAttribute(15, "GridToolBarTemplate", (RenderFragment)(toolbar =>
			{
				toolbar.AddMarkupContent(0, "<span class=\"k-toolbar-spacer\"></span>");
				toolbar.OpenComponent<GridSearchBox>(1);
				toolbar.AddAttribute(2, "DebounceDelay", 200);
				toolbar.CloseComponent();
			}));
			// Field strings must match CourseNodesDisplay property names for sorting, filtering
			// and search to bind. The date templates print the long day and month names, and since
			// times were truncated no time is shown.
			builder.AddAttribute(16, "GridColumns", (RenderFragment)(columns =>
			{
				AddColumn(columns, 0, "NodeHierarchyId", Localizer["Hierarchy Id"], false);
				AddColumn(columns, 1, "CourseNodeId", Localizer["Id"], false);
				AddColumn(columns, 2, "Title", Localizer["Title"], null);
				AddColumn(columns, 3, "CreateTime", Localizer["Created"], false,
					context => cell => cell.AddContent(0, (context as CourseNodesDisplay).CreateTime.ToString("dddd, dd MMMM yyyy")));
				AddColumn(columns, 4, "LastUpdateTime", Localizer["Updated"], false,
					context => cell => cell.AddContent(0, (context as CourseNodesDisplay).LastUpdateTime.ToString("dddd, dd MMMM yyyy")));
				AddColumn(columns, 5, "NumberOfPublished", Localizer["Number of published variants"], false);
			}));
			// The template gets the expanded row's item and binds a nested grid to that node's own
			// ContentDtos.
			builder.AddAttribute(17, "DetailTemplate", (RenderFragment<CourseNodesDisplay>)(courseNodeItem => detail =>
			{
				detail.OpenComponent<TelerikGrid<ContentDto>>(0);
				detail.AddAttribute(1, "Data", courseNodeItem.ContentDtos);
				detail.AddAttribute(2, "Pageable", true);
				detail.AddAttribute(3, "Sortable", true);
				detail.AddAttribute(4, "Resizable", true);
				detail.AddAttribute(5, "FilterMode", GridFilterMode.FilterMenu);
				detail.AddAttribute(6, "GridColumns", (RenderFragment)(contentColumns =>
				{
					AddColumn(contentColumns, 0, "ContentType", Localizer["Content type"], false);
					AddColumn(contentColumns, 1, "ContentVariant", Localizer["Variant"], false);
					AddColumn(contentColumns, 2, "PublishStatus", Localizer["Publish state"], false);
					AddColumn(contentColumns, 3, "CreateTime", Localizer["Created"], false,
						context => cell => cell.AddContent(0, (context as ContentDto).CreateTime.ToString("dd/MM/yyyy HH:mm:ss")));
					AddColumn(contentColumns, 4, "LastUpdateTime", Localizer["Updated"], false,
						context => cell => cell.AddContent(0, (context as ContentDto).LastUpdateTime.ToString("dd/MM/yyyy HH:mm:ss")));
				}));
				// Each content row expands into a CourseContentView, which receives the content
				// plus this component's userId and courseId.
				detail.AddAttribute(7, "DetailTemplate", (RenderFragment<ContentDto>)(courseContent => contentView =>
				{
					contentView.OpenComponent<CourseContentView>(0);
					contentView.AddAttribute(1, "currentContent", courseContent);
					contentView.AddAttribute(2, "userId", userId);
					contentView.AddAttribute(3, "courseId", courseId);
					contentView.CloseComponent();
				}));
				detail.CloseComponent();
			}));
			builder.CloseComponent();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// OpenRegion scopes the inner sequence numbers 0 to 4 per call, so several columns under
		/// one parent don't collide in diffing. A null editable omits the Editable attribute, as
		/// the Title column does, and a null template keeps the grid's default cell.
		/// </summary>
		private static void AddColumn(RenderTreeBuilder builder, int sequence, string field, string title, bool? editable, RenderFragment<object> template = null)
		{
			builder.OpenRegion(sequence);
			builder.OpenComponent<GridColumn>(0);
			builder.AddAttribute(1, "Field", field);
			builder.AddAttribute(2, "Title", title);
			if (editable.HasValue)
			{
				builder.AddAttribute(3, "Editable", editable.Value);
			}
			if (template != null)
			{
				builder.AddAttribute(4, "Template", template);
			}
			builder.CloseComponent();
			builder.CloseRegion();
		}
	}
}
