// Stand-in for Telerik UI for Blazor: editor tool descriptions and command arguments (Telerik.Blazor.Components.Editor).
using Telerik.Blazor.Components;

namespace Telerik.Blazor.Components.Editor
{
    /// <summary>A tool that maps to a browser editing command (document.execCommand name and button label).</summary>
    public abstract class CommandTool : IEditorTool
    {
        /// <summary>
        /// Command and Label exist only in this stub. Telerik's own tool classes carry no
        /// execCommand names, since its editor applies formatting through ProseMirror rather than
        /// document.execCommand.
        /// </summary>
        internal abstract string Command { get; }
        internal abstract string Label { get; }
    }

    public class Undo : CommandTool { internal override string Command => "undo"; internal override string Label => "↶"; }
    public class Redo : CommandTool { internal override string Command => "redo"; internal override string Label => "↷"; }
    public class Bold : CommandTool { internal override string Command => "bold"; internal override string Label => "B"; }
    public class Italic : CommandTool { internal override string Command => "italic"; internal override string Label => "I"; }
    public class Underline : CommandTool { internal override string Command => "underline"; internal override string Label => "U"; }
    public class Strikethrough : CommandTool { internal override string Command => "strikeThrough"; internal override string Label => "S"; }
    public class SubScript : CommandTool { internal override string Command => "subscript"; internal override string Label => "x₂"; }
    public class SuperScript : CommandTool { internal override string Command => "superscript"; internal override string Label => "x²"; }
    public class AlignLeft : CommandTool { internal override string Command => "justifyLeft"; internal override string Label => "⇤"; }
    public class AlignCenter : CommandTool { internal override string Command => "justifyCenter"; internal override string Label => "↔"; }
    public class AlignRight : CommandTool { internal override string Command => "justifyRight"; internal override string Label => "⇥"; }
    public class AlignJustify : CommandTool { internal override string Command => "justifyFull"; internal override string Label => "☰"; }
    public class UnorderedList : CommandTool { internal override string Command => "insertUnorderedList"; internal override string Label => "•"; }
    public class OrderedList : CommandTool { internal override string Command => "insertOrderedList"; internal override string Label => "1."; }
    public class Indent : CommandTool { internal override string Command => "indent"; internal override string Label => "→"; }
    public class Outdent : CommandTool { internal override string Command => "outdent"; internal override string Label => "←"; }
    public class CreateLink : CommandTool { internal override string Command => "createLink"; internal override string Label => "🔗"; }
    public class Unlink : CommandTool { internal override string Command => "unlink"; internal override string Label => "⛓"; }

    // Tools without a stand-in button.
    public class Format : IEditorTool { }
    public class FontSize : IEditorTool { }
    public class ForeColor : IEditorTool { }
    public class BackgroundColor : IEditorTool { }
    public class InsertImage : IEditorTool { }
    public class InsertTable : IEditorTool { }
    public class AddColumnBefore : IEditorTool { }
    public class AddColumnAfter : IEditorTool { }
    public class AddRowBefore : IEditorTool { }
    public class AddRowAfter : IEditorTool { }
    public class DeleteColumn : IEditorTool { }
    public class DeleteRow : IEditorTool { }
    public class DeleteTable : IEditorTool { }
    public class MergeCells : IEditorTool { }
    public class SplitCell : IEditorTool { }

    /// <summary>Switches between the formatted view and the HTML source.</summary>
    public class ViewHtml : IEditorTool { }

    public class FontFamily : IEditorTool
    {
        public string CommandName { get; set; }
        public List<EditorDropDownListItem> Data { get; set; }
    }

    /// <summary>Marks where the EditorCustomTool of the same name goes.</summary>
    public class CustomTool : IEditorTool
    {
        public CustomTool(string name) => Name = name;
        public string Name { get; }
    }

    public class EditorButtonGroup : IEditorTool
    {
        public EditorButtonGroup(params IEditorTool[] tools) => Tools = tools.ToList();
        public List<IEditorTool> Tools { get; }
    }

    public class EditorDropDownListItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }

    public static class EditorDropDownListToolItems
    {
        public static IEnumerable<EditorDropDownListItem> FontFamilyItems { get; } = new[] { "Arial", "Georgia", "Tahoma", "Times New Roman", "Verdana" }
            .Select(f => new EditorDropDownListItem { Text = f, Value = f }).ToList();
    }

    public abstract class ToolCommandArgsBase { }

    public class ImageCommandArgs : ToolCommandArgsBase
    {
        public ImageCommandArgs(string src, string alt, string width, string height) => (Src, Alt, Width, Height) = (src, alt, width, height);
        public string Src { get; }
        public string Alt { get; }
        public string Width { get; }
        public string Height { get; }
    }
}
