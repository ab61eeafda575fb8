/*
 * Registers the AD485x board plugin through its Plugin attribute; the class adds nothing to
 * PluginBase.
 */
using DortaTor.Desktop.Kitana.Core.Plugin;
using DortaTor.Desktop.Kitana.Plugin.Interfaces.Attributes;

namespace DortaTor.Desktop.Kitana.Plugins.Board.AD485x;

[Plugin("Board.AD485x", "AD485x", "Provides configuration, data capture, and analysis tools for the AD485x family of 20-bit simultaneous-sampling ADCs. Supports the EVAL-AD4858FMCZ evaluation board.", version: "0.2.0")]
public class AD485xPlugin : PluginBase
{
}
