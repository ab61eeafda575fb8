/*
 * Shows the options of an FFT analyzer and a histogram analyzer as editable parameters, and writes
 * each edit back to the analyzer it came from. InitializeNodeAsync creates one VirtualParameter
 * per option, starting each from the analyzer's current value. It groups them into two collections
 * placed side by side, calls DoLoadAsync, and then wires the observers. Each observer copies its
 * parameter's new value into the matching analyzer property. Both analyzers must be assigned
 * before initialization, and the observer collection created here is disposed together with the
 * node.
 */
using DortaTor.Desktop.Kitana.Analysis.Analyzers.CommonFFT;
using DortaTor.Desktop.Kitana.Analysis.Analyzers;
using DortaTor.Desktop.Kitana.Analysis.Enumerations;
using DortaTor.Desktop.Kitana.Parameter.Binding;
using DortaTor.Desktop.Kitana.Parameter.Range;
using DortaTor.Desktop.Kitana.Parameter;
using DortaTor.Desktop.Kitana.Plugin.Common.Configuration;
using System.Threading.Tasks;
using Widget = DortaTor.Desktop.Toolbox.Enumerations.Numerics.Widget;

namespace DortaTor.Desktop.Kitana.Plugins.Board.AD485x.Nodes
{
    public class AD485xAnalysisSettingsNode : BentoBoxNode
    {
        /// <summary>
        /// Assigned from outside through the two properties below. Initialization reads the
        /// analyzers' starting values from them, and the observer lambdas write edited values back
        /// into them.
        /// </summary>
        private CommonFFTAnalyzer? fftAnalyzer;
        private HistogramAnalyzer? histogramAnalyzer;

        /// <summary>
        /// These stay null until InitializeNodeAsync gets past its guard. SetupObservers
        /// dereferences them with ! because it only runs after they are all created.
        /// </summary>
        private VirtualParameter<int>? fftResolutionParam;
        private VirtualParameter<bool>? preferFullScalePowerParam;
        private VirtualParameter<FFTAnalysisKind>? presetParam;
        private VirtualParameter<SignalWindowingMode>? windowParam;
        private VirtualParameter<int>? numberOfHarmonicsParam;
        private VirtualParameter<int>? fundamentalBinsParam;
        private VirtualParameter<int>? harmonicBinsParam;
        private VirtualParameter<int>? dcBinsParam;
        private VirtualParameter<int>? worstOtherBinsParam;

        private VirtualParameter<int>? histResolutionParam;
        private VirtualParameter<BinaryNumberFormat>? histFormatParam;

        /// <summary>
        /// Created only in SetupObservers, so it stays null if initialization returned early.
        /// </summary>
        private IParameterObserverCollection? parameterObservers;

        public override string Title { get; set; } = "Analysis Settings";

        public CommonFFTAnalyzer? FftAnalyzer
        {
            get { return this.fftAnalyzer; }
            set { this.fftAnalyzer = value; }
        }

        public HistogramAnalyzer? HistogramAnalyzer
        {
            get { return this.histogramAnalyzer; }
            set { this.histogramAnalyzer = value; }
        }

        public override async Task InitializeNodeAsync()
        {
            // If either analyzer is missing, the node gets no parameters, grid items or observers.
            // Because of this, FftAnalyzer and HistogramAnalyzer must be set before the node is
            // initialized.
            if (fftAnalyzer is null || histogramAnalyzer is null)
            {
                return;
            }

            // FFT parameters
            var fftParamCollection = new ParameterCollection("FFT Settings");

            // Each parameter starts from the analyzer's current value, so the panel opens showing
            // the settings already in use instead of fixed defaults.
            fftResolutionParam = new VirtualParameter<int>("FftResolution", "Resolution",
                fftAnalyzer.Settings.Resolution, 0, "bits", null,
                Widget.NumericUpDown,
                null, new InputRange<int>(1, 32, 1));
            fftParamCollection.Add(fftResolutionParam);

            preferFullScalePowerParam = new VirtualParameter<bool>("PreferFullScalePower", "Prefer Full Scale Power",
                fftAnalyzer.Settings.PreferFullScalePower, false, null, null,
                Widget.CheckBox);
            fftParamCollection.Add(preferFullScalePowerParam);

            presetParam = new VirtualParameter<FFTAnalysisKind>("Preset", "Preset",
                fftAnalyzer.Settings.Preset, default, null, null,
                Widget.ComboBox);
            fftParamCollection.Add(presetParam);

            windowParam = new VirtualParameter<SignalWindowingMode>("Window", "Window",
                fftAnalyzer.Settings.Window, default, null, null,
                Widget.ComboBox);
            fftParamCollection.Add(windowParam);

            numberOfHarmonicsParam = new VirtualParameter<int>("NumberOfHarmonics", "Number of Harmonics",
                fftAnalyzer.Settings.NumberOfHarmonics, 0, null, null,
                Widget.NumericUpDown,
                null, new InputRange<int>(1, 20, 1));
            fftParamCollection.Add(numberOfHarmonicsParam);

            fundamentalBinsParam = new VirtualParameter<int>("FundamentalBins", "Fundamental Bins",
                fftAnalyzer.Settings.FundamentalBins, 0, null, null,
                Widget.NumericUpDown,
                null, new InputRange<int>(1, 100, 1));
            fftParamCollection.Add(fundamentalBinsParam);

            harmonicBinsParam = new VirtualParameter<int>("HarmonicBins", "Harmonic Bins",
                fftAnalyzer.Settings.HarmonicBins, 0, null, null,
                Widget.NumericUpDown,
                null, new InputRange<int>(1, 100, 1));
            fftParamCollection.Add(harmonicBinsParam);

            dcBinsParam = new VirtualParameter<int>("DcBins", "DC Bins",
                fftAnalyzer.Settings.DcBins, 0, null, null,
                Widget.NumericUpDown,
                null, new InputRange<int>(1, 100, 1));
            fftParamCollection.Add(dcBinsParam);

            worstOtherBinsParam = new VirtualParameter<int>("WorstOtherBins", "Worst Other Bins",
                fftAnalyzer.Settings.WorstOtherBins, 0, null, null,
                Widget.NumericUpDown,
                null, new InputRange<int>(1, 100, 1));
            fftParamCollection.Add(worstOtherBinsParam);

            // Histogram parameters
            var histParamCollection = new ParameterCollection("Histogram Settings");

            // The histogram values are read straight from the analyzer's own properties, while the
            // FFT values come through its Settings object. The observers write them back along the
            // same paths.
            histResolutionParam = new VirtualParameter<int>("HistResolution", "Resolution",
                histogramAnalyzer.Resolution, 0, "bits", null,
                Widget.NumericUpDown,
                null, new InputRange<int>(1, 32, 1));
            histParamCollection.Add(histResolutionParam);

            histFormatParam = new VirtualParameter<BinaryNumberFormat>("HistFormat", "Format",
                histogramAnalyzer.Format, default, null, null,
                Widget.ComboBox);
            histParamCollection.Add(histFormatParam);

            // Bento box grid layout: FFT settings on left, histogram settings on right
            this.AddGridItems(
                new BentoBoxGridItem(fftParamCollection, 0, 0, 1, 1),
                new BentoBoxGridItem(histParamCollection, 0, 1, 1, 1)
            );

            // These counts match the two grid items, which sit at row 0 in columns 0 and 1.
            RowCount = 1;
            ColumnCount = 2;

            // DoLoadAsync is awaited before SetupObservers runs, so anything it changes on the
            // parameters happens while no observer is attached yet.
            await this.DoLoadAsync();
            SetupObservers();

            // The ! holds because SetupObservers has just assigned the collection, so enabling is
            // the last step of initialization.
            await parameterObservers!.EnableAsync(false);
        }

        protected override void DoDispose()
        {
            // The null-conditional covers a node whose initialization stopped at the guard, since
            // the collection was never created in that case.
            parameterObservers?.Dispose();

            base.DoDispose();
        }

        private void SetupObservers()
        {
            // Eleven observers are registered, nine for the FFT settings and two for the
            // histogram. Each lambda reads the analyzer field when a change fires, not when it is
            // registered, so reassigning FftAnalyzer or HistogramAnalyzer later sends future edits
            // to the new instance.
            parameterObservers = new ParameterObserverCollection();

            // FFT parameter observers
            Observe(fftResolutionParam!, v => fftAnalyzer!.Settings.Resolution = v);
            Observe(preferFullScalePowerParam!, v => fftAnalyzer!.Settings.PreferFullScalePower = v);
            Observe(presetParam!, v => fftAnalyzer!.Settings.Preset = v);
            Observe(windowParam!, v => fftAnalyzer!.Settings.Window = v);
            Observe(numberOfHarmonicsParam!, v => fftAnalyzer!.Settings.NumberOfHarmonics = v);
            Observe(fundamentalBinsParam!, v => fftAnalyzer!.Settings.FundamentalBins = v);
            Observe(harmonicBinsParam!, v => fftAnalyzer!.Settings.HarmonicBins = v);
            Observe(dcBinsParam!, v => fftAnalyzer!.Settings.DcBins = v);
            Observe(worstOtherBinsParam!, v => fftAnalyzer!.Settings.WorstOtherBins = v);

            // Histogram parameter observers
            Observe(histResolutionParam!, v => histogramAnalyzer!.Resolution = v);
            Observe(histFormatParam!, v => histogramAnalyzer!.Format = v);
        }

        /// <summary>
        /// A generic wrapper that lets one line per parameter turn a plain setter into the
        /// asynchronous action shape the observer builder expects.
        /// </summary>
        private void Observe<T>(VirtualParameter<T> param, System.Action<T> apply)
        {
            parameterObservers!.CreateObserver(builder => builder
                .WithSource(param)
                .WithAction((sender, value) =>
                {
                    // The sender is ignored and the setter runs synchronously, so the returned
                    // task has always already completed.
                    apply(value);
                    return Task.CompletedTask;
                }));
        }
    }
}
