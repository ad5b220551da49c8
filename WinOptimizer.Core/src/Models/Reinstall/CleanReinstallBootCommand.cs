/*
 * Describes one ordered step of a boot-configuration plan, with flags for whether it needs admin
 * rights, changes boot configuration, reboots the machine or runs by default.
 */
namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallBootCommand
{
    public int Order { get; set; }
    public string Key { get; set; } = "";
    public string CommandLine { get; set; } = "";
    public string Purpose { get; set; } = "";
    public bool RequiresAdmin { get; set; } = true;
    public bool RequiresWindows { get; set; } = true;
    public bool MutatesBootConfiguration { get; set; }
    public bool RebootsMachine { get; set; }
    public bool ExecuteByDefault { get; set; }
}
