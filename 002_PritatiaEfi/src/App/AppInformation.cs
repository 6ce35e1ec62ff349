/*
 * Describes an installable application from a loaded assembly's metadata: the constructor copies
 * its version, informational version, location, simple name and company, and ToString joins them
 * into one line.
 */
using System.Reflection;

namespace Pritatia.Efi.App
{
    public class AppInformation : IInstallableApplication
    {
        public AppInformation(Assembly ass)
        {
            DefaultVersion = ass.GetName().Version;
            // Null when the assembly has no informational version attribute, like Company below
            // when the company attribute is absent.
            VersionSuffix = ass.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            FullPath = ass.Location;
            Name = ass.GetName().Name;
            Company = ass.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
        }
        public string[] FileExtensions { get; set; }
        public Version DefaultVersion { get; set; }
        public string VersionSuffix { get; set; }
        public string Company { get; set; }
        public string Name { get; set; }    
        public string FullPath { get; set; }

        public override string ToString()
        {
            return $"{Name} {DefaultVersion}-{VersionSuffix} by {Company} @ [{FullPath}]";
        }
    }
}
