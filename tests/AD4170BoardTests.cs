/*
 * Checks that each board assembly exposes exactly one plugin type and exactly one node per board
 * id, as the example's host search needs. It also checks that the AD4170 board's analysis captures
 * with its preset provider settings. Binding goes through Host.BindAsync, which feeds the same
 * samples to voltage0 and voltage1.
 */
using System.Reflection;
using DortaTor.Desktop.Kitana.Core.Plugin;
using DortaTor.Desktop.Kitana.Plugin.Interfaces.Attributes;
using DortaTor.Desktop.Kitana.Plugins.Board.AD4170;
using DortaTor.Desktop.Kitana.Plugins.Board.AD485x;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Common;

namespace Tests;

public class AD4170BoardTests
{
    [Theory]
    [InlineData("EVAL-AD4170-4ARDZ", typeof(AD4170Board), "Board.AD4170")]
    [InlineData("EVAL-AD4857FMCZ", typeof(AD4857Device), "Board.AD485x")]
    [InlineData("EVAL-AD4858FMCZ", typeof(AD4858Device), "Board.AD485x")]
    public void HostFindsThePluginAndTheNodeOfEachBoard(string boardId, Type node, string pluginId)
    {
        // Only the node's own assembly is searched, so both AD485x rows check the same plugin.
        var types = node.Assembly.GetTypes();
        var plugin = Assert.Single(types, type => type.GetCustomAttribute<PluginAttribute>() != null);
        Assert.Equal(pluginId, plugin.GetCustomAttribute<PluginAttribute>()!.Id);
        ((PluginBase)Activator.CreateInstance(plugin)!).Load();
        // Assert.Single fails if a second type claims the board id.
        Assert.Equal(node, Assert.Single(types, type => type.GetCustomAttribute<EvalBoardIdAttribute>()?.BoardId == boardId));
    }

    [Fact]
    public async Task BoardCapturesThousandSamplesOfItsOwnChannelsSingleShot()
    {
        var board = new AD4170Board();
        var samples = Enumerable.Range(0, 1500).Select(i => (double)i).ToArray();
        var analysis = await Host.BindAsync(board, samples);

        var provider = Assert.IsType<IIOChannelDataProvider>(analysis.DataProvider);
        // The expected preset is 4 bytes a sample, 1000 samples a channel, no circular buffer, and
        // channels that cannot be disabled.
        Assert.Equal((4, 1000, false, false), (provider.BytesPerSample, provider.SampleCountPerChannel, provider.CircularBuffer, provider.CanDisableChannels));
        // Same means the board hands its own channel list to the analysis node, not a copy.
        Assert.Same(board.Channels, analysis.Channels);

        await analysis.CaptureAsync();
        Assert.Equal(2, board.Channels.Count);
        // The capture keeps the first SampleCountPerChannel samples, so 1500 values 0…1499 become
        // 0…999 on both channels.
        Assert.All(board.Channels, channel => Assert.Equal(samples[..1000], channel.RawData));
    }
}
