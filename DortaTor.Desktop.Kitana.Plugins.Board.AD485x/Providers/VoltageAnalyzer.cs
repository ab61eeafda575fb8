/*
 * Computes voltage statistics for a captured channel. Raw samples are scaled to volts by a fixed
 * factor, and the maximum, minimum, mean, range, RMS and transition noise are stored under the
 * analyzer's Title in the channel's AnalyzedData. The raw series, sample count and waveform
 * aggregates are stored alongside them. Each statistic is computed by its own pass over the
 * samples.
 */
using DortaTor.Desktop.Kitana.Analysis;
using DortaTor.Desktop.Kitana.Analysis.Analyzers;
using DortaTor.Desktop.Kitana.Analysis.AnalyzerResults;
using DortaTor.Desktop.Kitana.Analysis.Extensions;
using DortaTor.Desktop.Toolbox.Enumerations.Numerics;
using System;

namespace DortaTor.Desktop.Kitana.Plugins.Board.AD485x.Providers;

[Result("Maximum (V)", typeof(double), Unit.Volt, NumberFormats.Decimal_6_1, "")]
[Result("Minimum (V)", typeof(double), Unit.Volt, NumberFormats.Decimal_6_1, "")]
[Result("Average (V)", typeof(double), Unit.Volt, NumberFormats.Decimal_6_1, "")]
[Result("Range", typeof(double), Unit.None, NumberFormats.Decimal_6, "")]
[Result("RMS (V)", typeof(double), Unit.Volt, NumberFormats.Decimal_6_1, "")]
[Result("Transition Noise (V)", typeof(double), Unit.Volt, NumberFormats.Decimal_6_1, "")]
public class VoltageAnalyzer : WaveformAnalyzer
{
    public override string Title { get; set; } = "Waveform";

    /// <summary>
    /// Volts per raw unit; a raw value of 1000 gives 0.12207 V.
    /// </summary>
    private const double SCALE = 0.00012207;

    public override void ProcessData(Channel channel)
    {    
        var results = channel.AnalyzedData[Title];
        var rawData = channel.RawData;

        var seriesData = new YSeriesData(rawData)
        {
            SourceChannel = channel,
        };

        // Period is the inverse of the sample rate, so 1,000,000 Hz gives 1e-6 s; a rate of zero
        // or less leaves it unset.
        if (channel.SampleFrequencyHz > 0.0)
        {
            seriesData.Period = 1.0D / channel.SampleFrequencyHz;
        }

        // Max, min and average are found on raw values and then scaled. Range is taken from the
        // scaled pair, so raw extremes of 100 and -100 give 0.024414.
        double max = CalculateMax(rawData) * SCALE;
        double min = CalculateMin(rawData) * SCALE;
        double average = CalculateAverage(rawData) * SCALE;
        double range = max - min;
        double rms = CalculateRMS(rawData, SCALE);
        double transitionNoise = CalculateTransitionNoise(rawData, SCALE);

        results.SetResultParameter("Maximum (V)", max);
        results.SetResultParameter("Minimum (V)", min);
        results.SetResultParameter("Average (V)", average);
        results.SetResultParameter("Range", range);
        results.SetResultParameter("RMS (V)", rms);
        results.SetResultParameter("Transition Noise (V)", transitionNoise);

        results.SeriesData = seriesData;
        results.SetResultParameter("Samples", rawData.Length);

        results.SetWaveformAggregates(rawData);
    }
    /// <summary>
    /// Linear scan starting from double.MinValue, which an empty span returns unchanged.
    /// </summary>
    private double CalculateMax(ReadOnlySpan<double> data)
    {
        double max = double.MinValue;
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i] > max) max = data[i];
        }
        return max;
    }

    private double CalculateMin(ReadOnlySpan<double> data)
    {
        double min = double.MaxValue;
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i] < min) min = data[i];
        }
        return min;
    }

    private double CalculateAverage(ReadOnlySpan<double> data)
    {
        double sum = 0;
        for (int i = 0; i < data.Length; i++)
        {
            sum += data[i];
        }
        // An empty span makes this 0/0, which is NaN in double arithmetic.
        return sum / data.Length;
    }

    private double CalculateRMS(ReadOnlySpan<double> data, double scale)
    {
        double sumOfSquares = 0;
        for (int i = 0; i < data.Length; i++)
        {
            // Scaling before squaring gives the same value as scaling the final root, since
            // sqrt(mean(s²x²)) = s·sqrt(mean(x²)) for a positive s.
            double scaled = data[i] * scale;
            sumOfSquares += scaled * scaled;
        }
        return Math.Sqrt(sumOfSquares / data.Length);
    }

    /// <summary>
    /// Population standard deviation of the raw samples (dividing by N, not N-1), then scaled. Raw
    /// data {0, 2} has mean 1 and variance 1, giving 1 × SCALE.
    /// </summary>
    private double CalculateTransitionNoise(ReadOnlySpan<double> data, double scale)
    {
        double mean = 0;
        for (int i = 0; i < data.Length; i++) mean += data[i];
        mean /= data.Length;

        double variance = 0;
        for (int i = 0; i < data.Length; i++)
        {
            double diff = data[i] - mean;
            variance += diff * diff;
        }
        return Math.Sqrt(variance / data.Length) * scale;
    }
}
