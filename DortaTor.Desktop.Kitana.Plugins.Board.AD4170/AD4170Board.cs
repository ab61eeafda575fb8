/*
 * Defines a board node for an IIO device and a plugin entry whose load step does nothing.
 * Attributes on the node declare its attribute view, block diagram, memory map, analysis tools and
 * documentation. After base initialization, the node looks for its analysis child and sets up that
 * child's channel data provider for fixed-size, non-circular captures over the node's channels.
 */
using DortaTor.Desktop.Kitana.Plugin.Common.Analysis;
using DortaTor.Desktop.Kitana.Plugin.Common.Analysis.OutputTypes;
using DortaTor.Desktop.Kitana.Plugin.Common.Markdown;
using DortaTor.Desktop.Kitana.Plugin.Common.MemoryMap;
using DortaTor.Desktop.Kitana.Plugin.Interfaces.Attributes;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Common;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Common.AttributeWizardsNode;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.PluginSupport;
using DortaTor.EvalStudioDiagramViewer.Plugin;
using System.Linq;
using System.Threading.Tasks;

namespace DortaTor.Desktop.Kitana.Plugins.Board.AD4170
{    
    [EvalBoardId("EVAL-AD4170-4ARDZ", "AD4170")]
    [IIOLite("Attributes", "AD4170-4.svg", IsDefaultView = true)]
    [Diagram("AD4170-4.svg", "Block Diagram")]
    [MemoryMap("ad4170.space", typeof(IIORegisterController), "Memory Map")]
    [Analysis("Analysis", typeof(IIOChannelDataProvider), new[] { typeof(DortaTor.Desktop.Kitana.Analysis.Analyzers.WaveformAnalyzer), typeof(DortaTor.Desktop.Kitana.Analysis.Analyzers.CommonFFT.CommonFFTAnalyzer), typeof(DortaTor.Desktop.Kitana.Analysis.Analyzers.HistogramAnalyzer) })]
    [Documentation("Documentation", "Documentation/Documentation.md")]
    public class AD4170Board : IIOTinyDeviceNode
    {
        public override string IIODeviceName => "ad4170";

        public override string Title { get; set; } = "AD4170";

        public override string FirmwareVersion => "100625";

        public override string FirmwareFileName => "EVAL-AD4170-4ARDZ_VIRTUAL.bin";

        public override async Task InitializeNodeAsync()
        {
            // Base initialization runs first, and the analysis child is searched for in Children
            // only after it completes.
            await base.InitializeNodeAsync();

            AnalysisNode analysis = Children.OfType<AnalysisNode>().FirstOrDefault();
            // If there is no analysis child, or its provider is some other type, this yields null
            // and the setup below is skipped without error.
            IIOChannelDataProvider dataProvider = analysis?.DataProvider as IIOChannelDataProvider;
            if (dataProvider != null)
            {
                // With 4 bytes per sample and 1000 samples, one capture holds 4000 bytes per
                // channel.
                dataProvider.BytesPerSample = 4;
                dataProvider.SampleCountPerChannel = 1000;
                dataProvider.CircularBuffer = false;
                dataProvider.CanDisableChannels = false;
                // The analysis node is given this node's Channels as its channel set.
                analysis.Channels = Channels;
            }
        }
    }

    [Plugin(id: "Board.AD4170", title: "AD4170", description: "Evaluation Studio Plugin for AD4170, a 24-Bit, DC to 50kHz Input Bandwidth, Multichannel, Low Noise Precision Sigma-Delta ADC with PGA", version: "0.2.0")]
    public class AD4170Plugin : Core.Plugin.PluginBase
    {
        /// <summary>
        /// Loading takes no extra steps here.
        /// </summary>
        protected override void DoLoad()
        {
        }
    }
}
