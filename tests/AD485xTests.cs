/*
 * Tests the AD485x devices' analyzer presets, image lookup, data provider, voltage analyzer and
 * settings panel. Device tests bind through Host.BindAsync with [1, 3] on two channels. The
 * analyzer and panel tests build their objects directly, without a device.
 */
using DortaTor.Desktop.Kitana.Analysis;
using DortaTor.Desktop.Kitana.Analysis.Analyzers;
using DortaTor.Desktop.Kitana.Analysis.Analyzers.CommonFFT;
using DortaTor.Desktop.Kitana.Analysis.Enumerations;
using DortaTor.Desktop.Kitana.Parameter;
using DortaTor.Desktop.Kitana.Plugins.Board.AD485x;
using DortaTor.Desktop.Kitana.Plugins.Board.AD485x.Nodes;
using DortaTor.Desktop.Kitana.Plugins.Board.AD485x.Providers;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.PluginSupport;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Utility.Linux;

namespace Tests;

public class AD485xTests
{
    /// <summary>
    /// Each expected voltage is a raw value times this factor, compared to 12 decimal places.
    /// </summary>
    private const double Scale = 0.00012207;

    [Theory]
    [InlineData(typeof(AD4857Device), "ad4858/bit/lvds/ad4857/system_top.bit.bin")]
    [InlineData(typeof(AD4858Device), "ad4858/bit/lvds/ad4858/system_top.bit.bin")]
    public async Task DevicePresetsItsAnalyzersAndLocatesItsImage(Type type, string image)
    {
        var device = (IIOLRCDeviceNode)Activator.CreateInstance(type)!;
        var analysis = await Host.BindAsync(device, [1, 3]);

        Assert.IsType<AD485XChannelDataProvider>(analysis.DataProvider);
        Assert.Same(device.Channels, analysis.Channels);
        var fft = analysis.Analyzers.OfType<CommonFFTAnalyzer>().Single().Settings;
        // The expected FFT preset is 24-bit, full-scale power, SNR with a Blackman 4-term window,
        // 5 harmonics, and bin counts 15, 15, 10 and 15.
        Assert.Equal((24, true, FFTAnalysisKind.SNR, SignalWindowingMode.Blackman4Term, 5, 15, 15, 10, 15),
            (fft.Resolution, fft.PreferFullScalePower, fft.Preset, fft.Window, fft.NumberOfHarmonics, fft.FundamentalBins, fft.HarmonicBins, fft.DcBins, fft.WorstOtherBins));
        var histogram = analysis.Analyzers.OfType<HistogramAnalyzer>().Single();
        Assert.Equal((24, BinaryNumberFormat.TwosComplement), (histogram.Resolution, histogram.Format));
        Assert.Equal("Analysis Settings", Assert.Single(analysis.Children.OfType<AD485xAnalysisSettingsNode>()).Title);
        // With interface-type "lvds", each device expects an image under a folder named after
        // itself.
        Assert.Equal(image, device.BitstreamFilePathLocator([new DeviceTreeProperty("interface-type", "lvds")]));
    }

    /// <summary>
    /// A device with sampling_frequency is expected to receive the provider's 500000, and its
    /// channels then report that rate. With only "other", the attribute keeps "7" and the channels
    /// report 0 Hz, since no rate attribute exists.
    /// </summary>
    [Theory]
    [InlineData("sampling_frequency", "500000", 500000)]
    [InlineData("other", "7", 0)]
    public async Task ProviderWritesItsSampleFrequencyToTheDeviceBeforeCapture(string attributeId, string expectedValue, double expectedRate)
    {
        var device = new AD4858Device();
        var attribute = new IIOAttribute(attributeId, "7");
        var analysis = await Host.BindAsync(device, [1, 3], attribute);
        ((AD485XChannelDataProvider)analysis.DataProvider).SampleFrequencyHz = 500000;

        await analysis.CaptureAsync();

        Assert.Equal(expectedValue, attribute.Value);
        Assert.All(device.Channels, channel => Assert.Equal(expectedRate, channel.SampleFrequencyHz));
        // Two samples are under any cap, so they pass through unchanged.
        Assert.All(device.Channels, channel => Assert.Equal([1, 3], channel.RawData));
    }

    /// <summary>
    /// At 1000 Hz the period is expected as 1/1000 = 0.001 s, and at 0 Hz it stays null.
    /// </summary>
    [Theory]
    [InlineData(1000, 0.001)]
    [InlineData(0, null)]
    public void VoltageAnalyzerGivesEachResultInVolts(double rate, double? period)
    {
        var channel = new Channel("voltage0") { RawData = [1, 3], SampleFrequencyHz = rate };

        new VoltageAnalyzer().ProcessData(channel);

        // The indexer creates missing results, so a wrong title would yield empty parameters and
        // the lookups below would throw.
        var results = channel.AnalyzedData["Waveform"];
        Assert.Equal(3 * Scale, (double)results.Parameters["Maximum (V)"], 12);
        Assert.Equal(1 * Scale, (double)results.Parameters["Minimum (V)"], 12);
        Assert.Equal(2 * Scale, (double)results.Parameters["Average (V)"], 12);
        Assert.Equal(2 * Scale, (double)results.Parameters["Range"], 12);
        // For [1, 3]: maximum 3, minimum 1, average 2, range 3 − 1 = 2, RMS √((1² + 3²)/2) = √5,
        // and transition noise 1. Each is scaled, including the unit-less "Range".
        Assert.Equal(Math.Sqrt(5) * Scale, (double)results.Parameters["RMS (V)"], 12);
        Assert.Equal(1 * Scale, (double)results.Parameters["Transition Noise (V)"], 12);
        // The sample count is expected as a boxed int, so a double 2.0 would fail.
        Assert.Equal(2, results.Parameters["Samples"]);
        Assert.Equal(period, results.SeriesData!.Period);
        Assert.Same(channel, results.SeriesData.SourceChannel);
    }

    [Fact]
    public async Task SettingsPanelOpensOnTheAnalyzersAndAppliesEditsUntilDisposed()
    {
        var fft = new CommonFFTAnalyzer();
        fft.Settings.NumberOfHarmonics = 5;
        var histogram = new HistogramAnalyzer { Resolution = 24 };
        var panel = new AD485xAnalysisSettingsNode { FftAnalyzer = fft, HistogramAnalyzer = histogram };
        await panel.InitializeNodeAsync();

        // Ordering by grid column expects FFT settings in the first column and histogram settings
        // in the second.
        var columns = panel.GridItems.OrderBy(item => item.Column).Select(item => (ParameterCollection)item.Content).ToList();
        Assert.Equal(["FFT Settings", "Histogram Settings"], columns.Select(column => column.Title));
        var harmonics = (VirtualParameter<int>)columns[0].Single(parameter => parameter.Id == "NumberOfHarmonics");
        var resolution = (VirtualParameter<int>)columns[1].Single(parameter => parameter.Id == "HistResolution");
        // The parameters open on the analyzers' current values.
        Assert.Equal((5, 24), (harmonics.Value, resolution.Value));

        // Observer actions run inline, so the analyzers change before the next line reads them.
        harmonics.Value = 7;
        resolution.Value = 16;
        Assert.Equal((7, 16), (fft.Settings.NumberOfHarmonics, histogram.Resolution));
        // 0 is outside the harmonics range, so the setter throws before storing and 7 stays.
        Assert.Throws<ArgumentException>(() => harmonics.Value = 0);
        Assert.Equal(7, fft.Settings.NumberOfHarmonics);

        // After Dispose, edits still change the parameter but are expected not to reach the
        // analyzer.
        panel.Dispose();
        harmonics.Value = 9;
        Assert.Equal(7, fft.Settings.NumberOfHarmonics);
    }

    [Fact]
    public async Task SettingsPanelWithoutBothAnalyzersBuildsNoParameters()
    {
        // With only the FFT analyzer set, the panel is expected to build no column at all, not an
        // FFT column alone.
        var panel = new AD485xAnalysisSettingsNode { FftAnalyzer = new CommonFFTAnalyzer() };

        await panel.InitializeNodeAsync();

        Assert.Empty(panel.GridItems);
    }
}
