// A stand-in for the host's IIO hardware framework and for the evaluation board behind it: the device is
// a name, its attributes and the samples each of its channels delivers, all handed in by the host.
using System.Globalization;
using System.Reflection;
using DortaTor.Desktop.Kitana.Analysis;
using DortaTor.Desktop.Kitana.Core;
using DortaTor.Desktop.Kitana.Extensions;
using DortaTor.Desktop.Kitana.Plugin.Common.Analysis;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Utility.Linux;
using DortaTor.Desktop.Toolbox.Extensions;

namespace DortaTor.Desktop.Kitana.Plugins.Hardware.IIO
{
    public interface IDeviceInfoIIO
    {
        IEnumerable<IIOAttribute> DeviceAttributes { get; }

        IIODevice? Device { get; }
    }

    public record IIODevice(string Name, List<IIOAttribute> Attributes, Dictionary<string, double[]> Samples);

    public class IIOAttribute(string uniqueId, string value)
    {
        public string UniqueId => uniqueId;

        public string Value { get; private set; } = value;

        // Stores the value on the device.
        public Task<bool> TrySetDataAsync(string data)
        {
            Value = data;
            return Task.FromResult(true);
        }
    }
}

namespace DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Common
{
    public class IIORegisterController;

    public class IIOChannelDataProvider : DataProvider
    {
        public int BytesPerSample { get; set; } = 2;

        public int SampleCountPerChannel { get; set; } = 4096;

        public bool CircularBuffer { get; set; } = true;

        public bool CanDisableChannels { get; set; } = true;

        // Each channel gets at most SampleCountPerChannel of its samples from the device of the nearest
        // IIO device ancestor, at the device's sampling_frequency (0 where the device has none).
        public override Task CaptureDataAsync(IEnumerable<Channel> channels)
        {
            var device = (Parent as IDeviceInfoIIO ?? Parent?.GetParentOfType<IDeviceInfoIIO>())?.Device;
            var rateText = device?.Attributes.FirstOrDefault(a => a.UniqueId.EqualsOrdinal("sampling_frequency", true))?.Value;
            double rate = rateText == null ? 0 : double.Parse(rateText, CultureInfo.InvariantCulture);
            foreach (var channel in channels)
            {
                channel.RawData = device != null && device.Samples.TryGetValue(channel.Name, out var samples) ? samples.Take(SampleCountPerChannel).ToArray() : [];
                channel.SampleFrequencyHz = rate;
            }
            return Task.CompletedTask;
        }
    }
}

namespace DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.PluginSupport
{
    public abstract class IIODeviceNode : Node, IDeviceInfoIIO
    {
        public abstract string IIODeviceName { get; }

        // The device the host binds this node to.
        public IIODevice? Device { get; set; }

        public IEnumerable<IIOAttribute> DeviceAttributes => Device?.Attributes ?? [];

        public List<Channel> Channels { get; } = [];

        // Makes a channel per device channel and an analysis node per [Analysis] on the class; the
        // board's own code hands the channels to the analysis node.
        public override async Task InitializeNodeAsync()
        {
            Channels.AddRange(Device?.Samples.Keys.Select(name => new Channel(name)) ?? []);
            foreach (var analysis in GetType().GetCustomAttributes<AnalysisAttribute>())
            {
                var provider = (DataProvider)Activator.CreateInstance(analysis.DataProviderType)!;
                var analyzers = analysis.AnalyzerTypes.Select(type => (Analyzer)Activator.CreateInstance(type)!);
                await AddChildAsync(new AnalysisNode(analysis.Title, provider, analyzers));
            }
        }
    }

    public abstract class IIOTinyDeviceNode : IIODeviceNode
    {
        public abstract string FirmwareVersion { get; }

        public abstract string FirmwareFileName { get; }
    }

    public abstract class IIOLRCDeviceNode : IIODeviceNode
    {
        public abstract string LRCResourcesJsonFileName { get; }

        public abstract IEnumerable<string> ExpectedIIODeviceNames { get; }

        // Builds the FPGA image's path from the board's device tree properties.
        public abstract Func<IEnumerable<DeviceTreeProperty>, string?> BitstreamFilePathLocator { get; }
    }
}

namespace DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Utility.Linux
{
    public record DeviceTreeProperty(string Name, string CurrentValueDisplayName);
}

namespace DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Utility
{
    public static class DeviceTreePropertyExtensions
    {
        public static DeviceTreeProperty Find(this IEnumerable<DeviceTreeProperty> properties, string name) =>
            properties.First(property => property.Name == name);
    }
}
