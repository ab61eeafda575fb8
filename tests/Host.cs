using DortaTor.Desktop.Kitana.Plugin.Common.Analysis;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.PluginSupport;

namespace Tests;

// Does the host's part as the example does: binds a board node to a stand-in device and initializes it.
static class Host
{
    public static async Task<AnalysisNode> BindAsync(IIODeviceNode node, double[] samples, params IIOAttribute[] attributes)
    {
        node.Device = new IIODevice(node.IIODeviceName, [.. attributes], new() { ["voltage0"] = samples, ["voltage1"] = samples });
        await node.InitializeNodeAsync();
        return node.Children.OfType<AnalysisNode>().Single(analysis => analysis.Title == "Analysis");
    }
}
