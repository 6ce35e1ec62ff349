namespace Pritatia.Efi.Comms.Modules;

/// <summary>
/// Manufacturing contract exposing a production date plus self-test and calibration actions.
/// </summary>
public interface IEfiManufacturing
{
    DateTime ProductionDate { get; }

    void SelfTest();
    void Calibrate();
}
