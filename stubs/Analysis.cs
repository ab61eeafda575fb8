// A stand-in for the host's analysis framework: channels, data providers, analyzers and their results,
// and the analysis node that runs a capture. The host's own analyzers (waveform, FFT, histogram) keep
// their settings and compute nothing here: their math is the host's.
using DortaTor.Desktop.Kitana.Analysis;
using DortaTor.Desktop.Kitana.Analysis.AnalyzerResults;
using DortaTor.Desktop.Kitana.Analysis.Enumerations;
using DortaTor.Desktop.Kitana.Core;
using DortaTor.Desktop.Kitana.Plugin.Common.Analysis.OutputTypes;
using DortaTor.Desktop.Toolbox.Enumerations.Numerics;

namespace DortaTor.Desktop.Kitana.Analysis
{
    public class Channel(string name)
    {
        public string Name => name;

        public double[] RawData { get; set; } = [];

        public double SampleFrequencyHz { get; set; }

        // The results of each analyzer, by its title.
        public AnalyzedDataCollection AnalyzedData { get; } = new();
    }

    public class AnalyzedDataCollection : Dictionary<string, AnalysisResults>
    {
        // Made on first use, so an analyzer can write its results without creating them.
        public new AnalysisResults this[string title] => TryGetValue(title, out var results) ? results : base[title] = new();
    }

    public abstract class DataProvider
    {
        public Node? Parent { get; set; }

        // Fills each channel's raw data and rate.
        public abstract Task CaptureDataAsync(IEnumerable<Channel> channels);
    }

    public abstract class Analyzer
    {
        public virtual string Title { get; set; } = "";

        public virtual void ProcessData(Channel channel)
        {
        }
    }
}

namespace DortaTor.Desktop.Kitana.Analysis.Analyzers
{
    public class WaveformAnalyzer : Analyzer;

    public class HistogramAnalyzer : Analyzer
    {
        public int Resolution { get; set; }

        public BinaryNumberFormat Format { get; set; }
    }
}

namespace DortaTor.Desktop.Kitana.Analysis.Analyzers.CommonFFT
{
    public class CommonFFTAnalyzer : Analyzer
    {
        public CommonFFTSettings Settings { get; } = new();
    }

    public class CommonFFTSettings
    {
        public int Resolution { get; set; }

        public bool PreferFullScalePower { get; set; }

        public FFTAnalysisKind Preset { get; set; }

        public SignalWindowingMode Window { get; set; }

        public int NumberOfHarmonics { get; set; }

        public int FundamentalBins { get; set; }

        public int HarmonicBins { get; set; }

        public int DcBins { get; set; }

        public int WorstOtherBins { get; set; }
    }
}

namespace DortaTor.Desktop.Kitana.Analysis.Enumerations
{
    public enum FFTAnalysisKind { THD, SNR }

    public enum SignalWindowingMode { Hann, Blackman4Term }

    public enum BinaryNumberFormat { OffsetBinary, TwosComplement }
}

namespace DortaTor.Desktop.Kitana.Analysis.AnalyzerResults
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ResultAttribute(string name, Type type, Unit unit, NumberFormats format, string description) : Attribute;

    public class YSeriesData(double[] values)
    {
        public double[] Values => values;

        public Channel? SourceChannel { get; set; }

        // Seconds between two values; null while unset.
        public double? Period { get; set; }
    }
}

namespace DortaTor.Desktop.Kitana.Plugin.Common.Analysis.OutputTypes
{
    public class AnalysisResults
    {
        public Dictionary<string, object> Parameters { get; } = [];

        public YSeriesData? SeriesData { get; set; }

        public void SetResultParameter(string name, object value) => Parameters[name] = value;
    }
}

namespace DortaTor.Desktop.Kitana.Analysis.Extensions
{
    public static class AnalysisResultsExtensions
    {
        // Feeds the host's waveform chart, which the stand-in does not draw.
        public static void SetWaveformAggregates(this AnalysisResults results, double[] data)
        {
        }
    }
}

namespace DortaTor.Desktop.Kitana.Plugin.Common.Analysis
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AnalysisAttribute(string title, Type dataProviderType, Type[] analyzerTypes) : Attribute
    {
        public string Title => title;

        public Type DataProviderType => dataProviderType;

        public Type[] AnalyzerTypes => analyzerTypes;
    }

    public class AnalysisNode : Node
    {
        public AnalysisNode(string title, DataProvider dataProvider, IEnumerable<Analyzer> analyzers)
        {
            Title = title;
            DataProvider = dataProvider;
            dataProvider.Parent = this;
            Analyzers = analyzers.ToList();
        }

        public DataProvider DataProvider { get; }

        public IEnumerable<Channel> Channels { get; set; } = [];

        public List<Analyzer> Analyzers { get; }

        // The host's capture run: the provider fills the channels, then every analyzer reads every channel.
        public async Task CaptureAsync()
        {
            await DataProvider.CaptureDataAsync(Channels);
            foreach (var analyzer in Analyzers)
            {
                foreach (var channel in Channels)
                {
                    analyzer.ProcessData(channel);
                }
            }
        }
    }
}
