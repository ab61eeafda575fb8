/*
 * Declares the ad4857 device node. Its attributes attach documentation, an Analysis view fed by
 * AD485XChannelDataProvider with voltage, FFT and histogram analyzers, a board id, a block-diagram
 * attribute view and a register map. After base initialization, InitializeNodeAsync finds the
 * child node titled "Analysis" and hands it the device's Channels. It then presets the FFT and
 * histogram analyzers for 24-bit data and, when both exist, adds a settings node holding both.
 */
using DortaTor.Desktop.Kitana.Extensions;
using DortaTor.Desktop.Kitana.Plugin.Common.Analysis;
using DortaTor.Desktop.Kitana.Plugin.Common.Markdown;
using DortaTor.Desktop.Kitana.Plugin.Common.MemoryMap;
using DortaTor.Desktop.Kitana.Plugin.Interfaces.Attributes;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Common;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Common.AttributeWizardsNode;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.PluginSupport;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Utility;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Utility.Linux;
using DortaTor.Desktop.Kitana.Plugins.Board.AD485x.Nodes;
using DortaTor.Desktop.Kitana.Plugins.Board.AD485x.Providers;
using DortaTor.Desktop.Kitana.Analysis.Analyzers.CommonFFT;
using DortaTor.Desktop.Kitana.Analysis.Analyzers;
using DortaTor.Desktop.Kitana.Analysis.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DortaTor.Desktop.Kitana.Plugins.Board.AD485x;

[DocumentationAttribute("Documentation", "Documentation/Documentation.md")]
[AnalysisAttribute("Analysis", typeof(AD485XChannelDataProvider), new[] { typeof(VoltageAnalyzer), typeof(CommonFFTAnalyzer), typeof(HistogramAnalyzer) })]
[EvalBoardIdAttribute("EVAL-AD4857FMCZ", "AD4857")]
[IIOLite("Attributes", "AD4857_FunctionalBlockDiagram.svg", IsDefaultView = true)]
[MemoryMap("AD4857.space", typeof(IIORegisterController), "Memory Map")]
public class AD4857Device : IIOLRCDeviceNode
{
    public override string Title { get; set; } = "AD4857";

    public override string IIODeviceName => "ad4857";

    public override string LRCResourcesJsonFileName => "LRCResources.ad4858.json";

    public override IEnumerable<string> ExpectedIIODeviceNames => new[] { "ad4857" };

    // The folder comes from the display name of the device tree's "interface-type" property; a
    // display name X gives "ad4858/bit/X/ad4857/system_top.bit.bin".
    public override Func<IEnumerable<DeviceTreeProperty>, string?> BitstreamFilePathLocator =>
        properties => $"ad4858/bit/{properties.Find("interface-type").CurrentValueDisplayName}/ad4857/system_top.bit.bin";

    public override async Task InitializeNodeAsync()
    {
        await base.InitializeNodeAsync();

        // Children is searched only after base initialization has completed. If no AnalysisNode is
        // titled "Analysis", or its provider is of another type, the method ends with nothing
        // changed.
        var analysisNode = Children.OfType<AnalysisNode>().FirstOrDefault(a => a.Title == "Analysis");

        if (analysisNode?.DataProvider is AD485XChannelDataProvider)
        {
            analysisNode.Channels = Channels;

            // Each analyzer is optional: a missing FFT analyzer only skips its presets, and a null
            // Analyzers collection leaves both lookups null.
            var fftAnalyzer = analysisNode.Analyzers?.OfType<CommonFFTAnalyzer>().FirstOrDefault();
            if (fftAnalyzer != null)
            {
                fftAnalyzer.Settings.Resolution = 24;
                fftAnalyzer.Settings.PreferFullScalePower = true;
                fftAnalyzer.Settings.Preset = FFTAnalysisKind.SNR;
                fftAnalyzer.Settings.Window = SignalWindowingMode.Blackman4Term;
                fftAnalyzer.Settings.NumberOfHarmonics = 5;
                fftAnalyzer.Settings.FundamentalBins = 15;
                fftAnalyzer.Settings.HarmonicBins = 15;
                fftAnalyzer.Settings.DcBins = 10;
                fftAnalyzer.Settings.WorstOtherBins = 15;
            }

            var histogramAnalyzer = analysisNode.Analyzers?.OfType<HistogramAnalyzer>().FirstOrDefault();
            if (histogramAnalyzer != null)
            {
                // Histogram codes are read as 24-bit two's complement, matching the FFT resolution
                // set above.
                histogramAnalyzer.Resolution = 24;
                histogramAnalyzer.Format = BinaryNumberFormat.TwosComplement;
            }

            // The settings node is added only when both analyzers were found, since it is given a
            // reference to each; otherwise the presets already applied still stand.
            if (fftAnalyzer != null && histogramAnalyzer != null)
            {
                var settingsNode = new AD485xAnalysisSettingsNode
                {
                    FftAnalyzer = fftAnalyzer,
                    HistogramAnalyzer = histogramAnalyzer
                };
                await analysisNode.AddChildAsync(settingsNode);
            }
        }
    }
}
