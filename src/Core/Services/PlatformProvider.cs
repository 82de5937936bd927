/*
 * Reports a fixed platform name, "Android", whatever device runs it.
 */
using Lightning.MAUI.Core.Framework.Settings;

namespace Lightning.MAUI.Core.Services;

public class PlatformProvider : IPlatformProvider
{
    public string Platform => "Android";
}
