using Microsoft.AspNetCore.Components;
using BelraNo.Client.Shared.Layouts;


namespace BelraNo.Client.Pages.InnerPage
{
    /// <summary>
    /// The Layout attribute applies to this class alone; pages get MainLayout from the router's
    /// DefaultLayout or their own Layout attribute.
    /// </summary>
    [Layout(typeof(MainLayout))]
    public class _imports : ComponentBase
    {
    }
}
