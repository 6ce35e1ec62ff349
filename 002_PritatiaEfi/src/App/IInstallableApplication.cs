/*
 * Settable metadata of an installable application: name, company, version and suffix, file path
 * and associated file extensions.
 */
using System;

namespace Pritatia.Efi.App
{
    public interface IInstallableApplication
    {
        Version DefaultVersion { get; set; }
        string VersionSuffix { get; set; }
        string[] FileExtensions { get; set; }       
        string Company { get; set; }
        string Name { get; set; }
        string FullPath { get; set; }
    }
}
