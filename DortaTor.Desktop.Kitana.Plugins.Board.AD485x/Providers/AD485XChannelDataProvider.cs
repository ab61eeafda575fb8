/*
 * Sets the device's sampling rate just before each capture. The configurable SampleFrequencyHz is
 * written as text to the device's "sampling_frequency" attribute, then the base IIO capture runs
 * on the given channels.
 */
using DortaTor.Desktop.Kitana.Analysis;
using DortaTor.Desktop.Kitana.Extensions;
using DortaTor.Desktop.Kitana.Parameter;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO;
using DortaTor.Desktop.Kitana.Plugins.Hardware.IIO.Common;
using DortaTor.Desktop.Toolbox.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DortaTor.Desktop.Kitana.Plugins.Board.AD485x.Providers;

public class AD485XChannelDataProvider : IIOChannelDataProvider
{
    [Configurable("Sample Frequency (Hz)")]
    public int SampleFrequencyHz { get; set; } = 1000000;

    public override async Task CaptureDataAsync(IEnumerable<Channel> channels)
    {
        // The device is the direct parent when that implements IDeviceInfoIIO, otherwise the
        // nearest such ancestor. With no device or no matching attribute, capture proceeds without
        // setting the rate.
        var iioDevice = Parent as IDeviceInfoIIO ?? Parent?.GetParentOfType<IDeviceInfoIIO>();
        var samplingFrequencyAttrib = iioDevice?.DeviceAttributes.FirstOrDefault(a => a.UniqueId.EqualsOrdinal("sampling_frequency", true));
        if (samplingFrequencyAttrib != null)
        {
            // The write's outcome is not checked before capture starts.
            await samplingFrequencyAttrib.TrySetDataAsync(SampleFrequencyHz.ToString());
        }

        await base.CaptureDataAsync(channels);
    }
}
