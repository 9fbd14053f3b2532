// Stand-in for Telerik UI for Blazor: TreeViewBinding (field names and item template per level, registered with the tree).
using Microsoft.AspNetCore.Components;

namespace Telerik.Blazor.Components
{
    public class TreeViewBinding : ComponentBase, IDisposable
    {
        [CascadingParameter] private TelerikTreeView Tree { get; set; }
        [Parameter] public int Level { get; set; }
        [Parameter] public string ParentIdField { get; set; }
        [Parameter] public string TextField { get; set; }
        [Parameter] public string ItemsField { get; set; }
        [Parameter] public RenderFragment<object> ItemTemplate { get; set; }

        protected override void OnInitialized() => Tree?.AddBinding(this);
        public void Dispose() => Tree?.RemoveBinding(this);
    }
}
