using System.Collections.Generic;

namespace WinOptimizer.Core.Models.Reinstall;

/// <summary>
/// A network adapter and the driver that would have to be restored after a clean install.
/// </summary>
public class CleanReinstallNetworkAdapterInfo
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string MacAddress { get; set; } = "";
    public string Status { get; set; } = "";
    public bool IsPhysical { get; set; }
    public bool IsWireless { get; set; }
    public string DriverProvider { get; set; } = "";
    public string DriverVersion { get; set; } = "";
    public string DriverInfName { get; set; } = "";

    public bool HasDriverPackage => !string.IsNullOrWhiteSpace(DriverInfName);
}

/// <summary>
/// Drivers to back up so the reinstalled system can reach the network. Nothing is exported while
/// the plan is a draft; the pack only names what would be exported.
/// </summary>
public class CleanReinstallNetworkDriverSafetyPack
{
    public bool IsReady { get; set; }
    public string ExportRoot { get; set; } = "";
    public List<CleanReinstallNetworkAdapterInfo> Adapters { get; set; } = [];
    public List<string> DriverInfNames { get; set; } = [];
    public List<string> Notes { get; set; } = [];
}
