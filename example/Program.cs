// Plays the host's part: loads both board plugins, binds the board's node to a stand-in device fed with
// the samples of a file, applies settings, captures and prints the analysis.
using System.Globalization;
using System.Reflection;
using DortaTor.Desktop.Kitana.Analysis.Analyzers;
using DortaTor.Desktop.Kitana.Analysis.Analyzers.CommonFFT;
using DortaTor.Desktop.Kitana.Core.Plugin;
using DortaTor.Desktop.Kitana.Parameter;
using DortaTor.Desktop.Kitana.Plugin.Common.Analysis;
using DortaTor.Desktop.Kitana.Plugin.Common.Configuration;
using DortaTor.Desktop.Kitana.Plugin.Interfaces.Attributes;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.PluginSupport;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Utility.Linux;

// Needs a board id and a samples file; every later argument is an optional name=value setting.
// Exit code 2 marks a usage error, and 1 marks an unknown board.
if (args.Length < 2)
{
    Console.WriteLine("usage: dotnet run --project example -- <board id> <samples file> [name=value ...]");
    return 2;
}
// Both double.Parse of the samples and Convert.ChangeType in Set read the current culture, so this
// makes "0.5" parse the same on every machine.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

// Sorting the file names fixes the order in which plugins load and print.
var types = Directory.GetFiles(AppContext.BaseDirectory, "Board.*.dll").Order().Select(Assembly.LoadFrom).SelectMany(assembly => assembly.GetTypes()).ToList();
foreach (var type in types)
{
    // Each plugin type is created with its parameterless constructor and loaded before any board
    // node exists.
    if (type.GetCustomAttribute<PluginAttribute>() is { } plugin)
    {
        ((PluginBase)Activator.CreateInstance(type)!).Load();
        Console.WriteLine($"Plugin {plugin.Id}: {plugin.Title} {plugin.Version}");
    }
}

// ToDictionary throws if two loaded types claim the same board id. The keys then compare
// case-sensitively.
var boards = types.Where(type => type.GetCustomAttribute<EvalBoardIdAttribute>() != null).ToDictionary(type => type.GetCustomAttribute<EvalBoardIdAttribute>()!.BoardId);
if (!boards.TryGetValue(args[0], out var boardType))
{
    Console.WriteLine($"Unknown board {args[0]}; known boards: {string.Join(", ", boards.Keys)}");
    return 1;
}

// One line a sample, one comma-separated code a channel.
var rows = File.ReadLines(args[1]).Where(line => line.Trim() != "").Select(line => line.Split(',').Select(code => double.Parse(code)).ToArray()).ToList();
// Column i of the file becomes device channel "voltage{i}". For example, the lines "1,3" and "2,4"
// give voltage0 = [1, 2] and voltage1 = [3, 4]. The column count comes from the first non-blank
// line, so the file needs at least one.
var samples = Enumerable.Range(0, rows[0].Length).ToDictionary(column => $"voltage{column}", column => rows.Select(row => row[column]).ToArray());
var node = (IIODeviceNode)Activator.CreateInstance(boardType)!;
// The only device attribute is sampling_frequency at "0", so channels report 0 Hz unless the
// board's provider writes a rate.
node.Device = new IIODevice(node.IIODeviceName, [new IIOAttribute("sampling_frequency", "0")], samples);
// Device must be set before this call, because the channels are made from its sample columns.
await node.InitializeNodeAsync();
Console.WriteLine($"Board {args[0]}: {node.Title} on device {node.IIODeviceName}");

var analysis = node.Children.OfType<AnalysisNode>().First(child => child.Title == "Analysis");
// Without this panel, the parameter list is empty and every setting falls through to the provider
// or the device tree.
var panel = analysis.Children.OfType<BentoBoxNode>().FirstOrDefault(child => child.Title == "Analysis Settings");
var parameters = panel?.GridItems.Select(item => item.Content).OfType<ParameterCollection>().SelectMany(collection => collection).ToList() ?? [];
List<DeviceTreeProperty> properties = [];
foreach (var setting in args.Skip(2))
{
    // The name ends at the first '='. For example, "a=b=c" gives name "a" and value "b=c".
    var (name, value) = (setting.Split('=')[0], setting[(setting.IndexOf('=') + 1)..]);
    try
    {
        // Lookup order is a panel parameter by Id, then a Configurable provider property, then a
        // device tree property.
        if (parameters.FirstOrDefault(parameter => parameter.Id == name) is { } parameter)
        {
            // Setting through reflection runs the parameter's range check and observers. A refusal
            // arrives wrapped in TargetInvocationException, which the catch unwraps.
            Set(parameter, parameter.GetType().GetProperty("Value")!, value);
        }
        else if (analysis.DataProvider.GetType().GetProperty(name) is { } property && property.IsDefined(typeof(ConfigurableAttribute)))
        {
            Set(analysis.DataProvider, property, value);
        }
        else
        {
            // Unmatched names are kept only for the LRC board's image lookup below.
            properties.Add(new DeviceTreeProperty(name, value));
        }
    }
    catch (Exception error)
    {
        // A refused setting is reported and skipped, and the remaining settings are still applied.
        Console.WriteLine($"{setting} refused: {(error.InnerException ?? error).Message}");
    }
}

if (node is IIOTinyDeviceNode tiny)
{
    Console.WriteLine($"Firmware {tiny.FirmwareVersion}: {tiny.FirmwareFileName}");
}
// The image path is only looked up when some setting became a device tree property.
if (node is IIOLRCDeviceNode lrc && properties.Count > 0)
{
    Console.WriteLine($"FPGA image: {lrc.BitstreamFilePathLocator(properties)}");
}

// The provider fills the channels first, and then each analyzer processes each channel.
await analysis.CaptureAsync();
foreach (var channel in analysis.Channels)
{
    Console.WriteLine($"{channel.Name}: {channel.RawData.Length} samples at {channel.SampleFrequencyHz} Hz");
    foreach (var (analyzer, results) in channel.AnalyzedData)
    {
        foreach (var (name, value) in results.Parameters)
        {
            Console.WriteLine($"  {analyzer} {name}: {value}");
        }
        // A series without a period prints "unset".
        Console.WriteLine($"  {analyzer} series period: {results.SeriesData?.Period?.ToString() ?? "unset"}");
    }
}
foreach (var fft in analysis.Analyzers.OfType<CommonFFTAnalyzer>())
{
    // Every public property of the FFT settings is listed through reflection.
    Console.WriteLine("FFT: " + string.Join(", ", fft.Settings.GetType().GetProperties().Select(property => $"{property.Name}={property.GetValue(fft.Settings)}")));
}
foreach (var histogram in analysis.Analyzers.OfType<HistogramAnalyzer>())
{
    Console.WriteLine($"Histogram: Resolution={histogram.Resolution}, Format={histogram.Format}");
}
return 0;

// Parses the text into the property's type and sets it; the property may refuse the value.
static void Set(object target, PropertyInfo property, string text)
{
    var type = property.PropertyType;
    // Enums parse by member name, case-sensitively. Other types go through Convert.ChangeType, so
    // "7" sets an int and "true" sets a bool.
    property.SetValue(target, type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type));
}
