// A stand-in for the host program's framework: plugin base, plugin and screen attributes, the node tree
// and the toolbox. It holds only what the board plugins and the example call; the host's screens
// (documentation, attribute views, diagrams, memory maps) are declared here but not drawn.
namespace DortaTor.Desktop.Kitana.Core.Plugin
{
    public abstract class PluginBase
    {
        // Called by the host once it has created the plugin.
        public void Load() => DoLoad();

        protected virtual void DoLoad()
        {
        }
    }
}

namespace DortaTor.Desktop.Kitana.Core
{
    public class Node : IDisposable
    {
        public virtual string Title { get; set; } = "";

        public Node? Parent { get; private set; }

        public List<Node> Children { get; } = [];

        public async Task AddChildAsync(Node child)
        {
            Children.Add(child);
            child.Parent = this;
            await child.InitializeNodeAsync();
        }

        public virtual Task InitializeNodeAsync() => Task.CompletedTask;

        public void Dispose() => DoDispose();

        protected virtual void DoDispose()
        {
        }
    }
}

namespace DortaTor.Desktop.Kitana.Extensions
{
    using DortaTor.Desktop.Kitana.Core;

    public static class NodeExtensions
    {
        // The nearest ancestor of the node that is a T, or default where there is none.
        public static T? GetParentOfType<T>(this Node node)
        {
            for (Node? parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is T match)
                {
                    return match;
                }
            }
            return default;
        }
    }
}

namespace DortaTor.Desktop.Kitana.Plugin.Interfaces.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute(string id, string title, string description, string version) : Attribute
    {
        public string Id => id;

        public string Title => title;

        public string Version => version;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EvalBoardIdAttribute(string boardId, string deviceName) : Attribute
    {
        public string BoardId => boardId;
    }
}

namespace DortaTor.Desktop.Kitana.Plugin.Common.Markdown
{
    public class DocumentationAttribute(string title, string path) : Attribute;
}

namespace DortaTor.Desktop.Kitana.Plugin.Common.MemoryMap
{
    public class MemoryMapAttribute(string file, Type controllerType, string title) : Attribute;
}

namespace DortaTor.EvalStudioDiagramViewer.Plugin
{
    public class DiagramAttribute(string file, string title) : Attribute;
}

namespace DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Common.AttributeWizardsNode
{
    public class IIOLiteAttribute(string title, string svgFile) : Attribute
    {
        public bool IsDefaultView { get; set; }
    }
}

namespace DortaTor.Desktop.Toolbox.Enumerations.Numerics
{
    public enum Widget { NumericUpDown, CheckBox, ComboBox }

    public enum Unit { None, Volt }

    public enum NumberFormats { Decimal_6, Decimal_6_1 }
}

namespace DortaTor.Desktop.Toolbox.Extensions
{
    public static class StringExtensions
    {
        public static bool EqualsOrdinal(this string text, string other, bool ignoreCase) =>
            string.Equals(text, other, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }
}
