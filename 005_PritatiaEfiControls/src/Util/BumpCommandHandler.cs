/*
 * Command that adjusts a FirmwareVersionEditor. The string parameter names the field and
 * direction: "+M"/"-M" for Major, "+m"/"-m" for Minor, "+b"/"-b" for Build, and "+r"/"-r" for
 * ReleaseType. After any call, the editor rebuilds its Version from the current fields.
 */
namespace Pritatia.Efi.Controls.Util;

using System;
using System.Windows.Input;

/// <summary>
/// Class to adjust version up/down.
/// </summary>
public class BumpCommandHandler : ICommand
{
    private FirmwareVersionEditor _editor;

    internal BumpCommandHandler(FirmwareVersionEditor editor)
    {
        _editor = editor;
    }

    public event EventHandler CanExecuteChanged;

    /// <summary>
    /// Always ready to wrok.
    /// </summary>
    /// <param name="parameter"></param>
    /// <returns></returns>
    public bool CanExecute(object parameter)
    {
        return true;
    }

    /// <summary>
    /// Bump the version number.
    /// </summary>
    /// <param name="parameter"></param>
    public void Execute(object parameter)
    {
        // A null or unrecognised parameter changes no field, but UpdateVersion still runs.
        var command = parameter as string;

        if (command != null)
        {
            if (command == "+M")
            {
                _editor.Major++;
            }
            else if (command == "+m")
            {
                _editor.Minor++;
            }
            else if (command == "+b")
            {
                _editor.Build++;
            }
            else if (command == "+r")
            {
                _editor.ReleaseType = IncrementRelease();
            }

            // This chain is separate from the "+" chain above; a "+" command matches none of its
            // cases.
            if (command == "-M")
            {
                // The fields are uint, so a field at 0 stays at 0 instead of wrapping to
                // 4294967295.
                if (_editor.Major > 0) _editor.Major--;
            }
            else if (command == "-m")
            {
                if (_editor.Minor > 0) _editor.Minor--;
            }
            else if (command == "-b")
            {
                if (_editor.Build > 0) _editor.Build--;
            }
            else if (command == "-r")
            {
                _editor.ReleaseType = DecrementRelease();
            }
        }

        // Setting Version fires the editor's change callback, which writes the same values back
        // into Major, Minor, Build and ReleaseType.
        _editor.UpdateVersion();
    }

    /// <summary>
    /// Make releasetype that of next tier.
    /// </summary>
    /// <returns></returns>
    private ReleaseType IncrementRelease()
    {
        // "+r" moves from Production toward TestInternal (Production, ReleaseCandidate, Beta,
        // Alpha, TestInternal) and then to Invalid. Invalid stays Invalid.
        switch (_editor.ReleaseType)
        {
            case ReleaseType.TestInternal: return ReleaseType.Invalid;
            case ReleaseType.Alpha: return ReleaseType.TestInternal;
            case ReleaseType.Beta: return ReleaseType.Alpha;
            case ReleaseType.ReleaseCandidate: return ReleaseType.Beta;
            case ReleaseType.Production: return ReleaseType.ReleaseCandidate;
            case ReleaseType.Invalid: return ReleaseType.Invalid;

            default: return ReleaseType.Invalid;
        }
    }

    /// <summary>
    /// Make the release type that of the previous tier.
    /// </summary>
    /// <returns></returns>
    private ReleaseType DecrementRelease()
    {
        // "-r" moves the other way, from TestInternal toward Production, and then to Invalid.
        // Invalid and unknown values go to Alpha, so repeated "-r" cycles through every tier.
        switch (_editor.ReleaseType)
        {
            case ReleaseType.TestInternal: return ReleaseType.Alpha;
            case ReleaseType.Alpha: return ReleaseType.Beta;
            case ReleaseType.Beta: return ReleaseType.ReleaseCandidate;
            case ReleaseType.ReleaseCandidate: return ReleaseType.Production;
            case ReleaseType.Production: return ReleaseType.Invalid;
            case ReleaseType.Invalid: return ReleaseType.Alpha;

            default: return ReleaseType.Alpha;
        }
    }
}
