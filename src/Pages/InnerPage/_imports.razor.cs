using Microsoft.AspNetCore.Components;
using BelraNo.Client.Shared.Layouts;


namespace BelraNo.Client.Pages.InnerPage
{
    /// <summary>
    /// Pages that declare their own Layout attribute override MainLayout.
    /// </summary>
    [Layout(typeof(MainLayout))]
    public class _imports : ComponentBase
    {
    }
}
