/*
 * Installation details: company, name, install path and file extensions to associate.
 */
namespace Pritatia.Efi.Apps
{
    public interface IInstallableApplication
    {
        string[] FileExtensions { get; }
        string Company { get;}
        string Name { get; }
        string FullPath { get;  }
    }

}
