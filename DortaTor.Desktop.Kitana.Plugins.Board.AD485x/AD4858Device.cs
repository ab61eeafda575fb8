/*
 * Declares the ad4858 device node, with the same attribute set as the AD4857 node but its own
 * board id, diagram and register map. After base initialization, InitializeNodeAsync locates the
 * "Analysis" child and gives it the device's Channels. When its provider is
 * AD485XChannelDataProvider, it also tunes the FFT and histogram analyzers for 24-bit two's
 * complement data and, if both are present, attaches a settings node that references them.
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
[EvalBoardIdAttribute("EVAL-AD4858FMCZ", "AD4858")]
[IIOLite("Attributes", "AD4858_FunctionalBlockDiagram.svg", IsDefaultView = true)]
[MemoryMap("AD4858.space", typeof(IIORegisterController), "Memory Map")]
public class AD4858Device : IIOLRCDeviceNode
{
    public override string Title { get; set; } = "AD4858";

    public override string IIODeviceName => "ad4858";

    public override string LRCResourcesJsonFileName => "LRCResources.ad4858.json";

    public override IEnumerable<string> ExpectedIIODeviceNames => new[] { "ad4858" };

    // The interface folder is the display name of the "interface-type" device tree property, so a
    // display name X yields "ad4858/bit/X/ad4858/system_top.bit.bin".
    public override Func<IEnumerable<DeviceTreeProperty>, string?> BitstreamFilePathLocator =>
        properties => $"ad4858/bit/{properties.Find("interface-type").CurrentValueDisplayName}/ad4858/system_top.bit.bin";

    public override async Task InitializeNodeAsync()
    {
        await base.InitializeNodeAsync();

        // The lookup happens after base initialization finishes. With no AnalysisNode titled
        // "Analysis", or a provider of a different type, nothing below runs.
        var analysisNode = Children.OfType<AnalysisNode>().FirstOrDefault(a => a.Title == "Analysis");

        if (analysisNode?.DataProvider is AD485XChannelDataProvider)
        {
            analysisNode.Channels = Channels;

            // A missing FFT analyzer, or a null Analyzers collection, just skips the presets that
            // follow.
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
                // Matches the 24-bit FFT resolution and reads samples as two's complement codes.
                histogramAnalyzer.Resolution = 24;
                histogramAnalyzer.Format = BinaryNumberFormat.TwosComplement;
            }

            // Both analyzers are required because the settings node keeps a reference to each; if
            // either is missing, no node is added but the presets remain.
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
