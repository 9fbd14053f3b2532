// Stand-in for Telerik UI for Blazor (Telerik.UI.for.Blazor): enums, event arguments, state and data-source types.
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class TelerikServiceCollectionExtensions
    {
        public static IServiceCollection AddTelerikBlazor(this IServiceCollection services) => services;
    }
}

namespace Telerik.Blazor
{
    public enum GridFilterMode { None, FilterRow, FilterMenu }
    public enum GridEditMode { None, Incell, Inline, Popup }
    public enum ButtonType { Button, Submit, Reset }
    public enum AvatarType { Text, Image, Icon }
    public enum TooltipShowEvent { Hover, Click }
    public enum TooltipPosition { Top, Bottom, Left, Right }
    public enum FormValidationMessageType { Inline, Tooltip, None }
    public enum TreeViewDropPosition { Over, Before, After }
}

namespace Telerik.DataSource
{
    public enum ListSortDirection { Ascending, Descending }

    public class SortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public class GroupDescriptor
    {
        public string Member { get; set; }
        public Type MemberType { get; set; }
    }
}

namespace Telerik.SvgIcons
{
    public interface ISvgIcon { string Name { get; } }

    public static class SvgIcon
    {
        private sealed record Icon(string Name) : ISvgIcon;
        public static ISvgIcon Save { get; } = new Icon("save");
        public static ISvgIcon Cancel { get; } = new Icon("cancel");
        public static ISvgIcon Trash { get; } = new Icon("trash");
    }
}

namespace Telerik.Blazor.Components
{
    using Telerik.Blazor;
    using Telerik.DataSource;

    public enum TreeViewSelectionMode { None, Single, Multiple }

    public interface IEditorTool { }

    public class GridCommandEventArgs
    {
        public object Item { get; set; }
        public bool IsNew { get; set; }
    }

    public class GridState<TItem>
    {
        public ICollection<SortDescriptor> SortDescriptors { get; set; } = new List<SortDescriptor>();
        public ICollection<GroupDescriptor> GroupDescriptors { get; set; } = new List<GroupDescriptor>();
        public ICollection<int> CollapsedGroups { get; set; } = new List<int>();
    }

    public class GridStateEventArgs<TItem>
    {
        public GridState<TItem> GridState { get; set; }
    }

    public class NotificationModel
    {
        public string Text { get; set; }
        public string ThemeColor { get; set; }
        public int CloseAfter { get; set; } = 5000;
    }

    public class GaugePointer
    {
        public double? Value { get; set; }
        public string Color { get; set; }
    }

    public class GaugeCenterLabelTemplateContext
    {
        public List<GaugePointer> Pointers { get; set; } = new();
    }

    public class TreeViewDropEventArgs
    {
        public object Item { get; set; }
        public object DestinationItem { get; set; }
        public TreeViewDropPosition DropPosition { get; set; }
    }

    /// <summary>Field access by name for the data-bound components ("A.B" paths, dictionaries such as ExpandoObject).</summary>
    internal static class Reflect
    {
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static object Get(object item, string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            foreach (var part in path.Split('.'))
            {
                if (item == null) return null;
                if (item is IDictionary<string, object> d) { d.TryGetValue(part, out item); continue; }
                var t = item.GetType();
                var p = t.GetProperty(part);
                if (p != null) { item = p.GetValue(item); continue; }
                var f = t.GetField(part);
                if (f == null) return null;
                item = f.GetValue(item);
            }
            return item;
        }

        public static bool Has(object item, string name) =>
            item != null && !string.IsNullOrEmpty(name) && (item.GetType().GetProperty(name) != null || item.GetType().GetField(name) != null);

        /// <summary>Type of the member at the end of path (null when unknown).</summary>
        public static Type TypeOf(object item, string path)
        {
            var (owner, name) = Owner(item, path);
            if (owner == null) return null;
            if (owner is IDictionary<string, object> d) return d.TryGetValue(name, out var v) ? v?.GetType() : null;
            return owner.GetType().GetProperty(name)?.PropertyType ?? owner.GetType().GetField(name)?.FieldType;
        }

        /// <summary>Converts text from an input to the member's type and assigns it; unparsable text is ignored.</summary>
        public static void Set(object item, string path, object value)
        {
            var (owner, name) = Owner(item, path);
            if (owner == null) return;
            var type = TypeOf(item, path) ?? typeof(string);
            object converted;
            try { converted = Convert(value, type); } catch { return; }
            if (owner is IDictionary<string, object> d) { d[name] = converted; return; }
            var p = owner.GetType().GetProperty(name);
            if (p != null) { if (p.CanWrite) p.SetValue(owner, converted); return; }
            owner.GetType().GetField(name)?.SetValue(owner, converted);
        }

        public static object Convert(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || (value is string s0 && s0.Length == 0 && target != typeof(string)))
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            var s = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target.IsEnum) return Enum.Parse(target, s);
            if (target == typeof(Guid)) return Guid.Parse(s);
            if (target == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(s, target, CultureInfo.InvariantCulture);
        }

        /// <summary>Sort order of cell values; values that cannot be compared are ordered by their text.</summary>
        public static readonly IComparer<object> Order = Comparer<object>.Create((a, b) =>
        {
            try { return Comparer<object>.Default.Compare(a, b); }
            catch (ArgumentException) { return string.Compare(a?.ToString(), b?.ToString(), StringComparison.Ordinal); }
        });

        public static T Clone<T>(T item) => item == null ? item : (T)CloneMethod.Invoke(item, null);

        public static bool IsNumeric(Type t)
        {
            t = t == null ? null : Nullable.GetUnderlyingType(t) ?? t;
            return t != null && (t.IsPrimitive && t != typeof(bool) && t != typeof(char) || t == typeof(decimal));
        }

        public static string Css(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        private static (object owner, string name) Owner(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path)) return (null, null);
            var i = path.LastIndexOf('.');
            return i < 0 ? (item, path) : (Get(item, path[..i]), path[(i + 1)..]);
        }

        public static IEnumerable<object> Items(object value) => value is IEnumerable e && value is not string ? e.Cast<object>() : Enumerable.Empty<object>();
    }
}
