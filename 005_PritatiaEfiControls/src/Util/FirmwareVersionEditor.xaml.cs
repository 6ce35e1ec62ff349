using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace Pritatia.Efi.Controls.Util;

/// <summary>
/// Editor for FirmwareVersion.
/// </summary>
public partial class FirmwareVersionEditor : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// These fields are a working copy. Setting Version copies its parts in, and commands edit the
    /// fields and then rebuild Version.
    /// </summary>
    private uint _major;
    private uint _minor;
    private uint _build;
    private ReleaseType _releaseType;

    /// <summary>
    /// Constructor.
    /// </summary>
    public FirmwareVersionEditor()
    {
        // The default Version never raises OnFirmwareVersionChanged, so the editor shows 0.0.0
        // Production until a Version is set.
        ReleaseType = ReleaseType.Production;
        // The command has no change notification, so it must exist before InitializeComponent lets
        // XAML bind to it.
        ExpressionHandlerCommand = new BumpCommandHandler(this);
        InitializeComponent();
    }

    /// <summary>
    /// The firmware version represented by the editor.
    /// </summary>
    public FirmwareVersion Version
    {
        get { return (FirmwareVersion)GetValue(VersionProperty); }
        set { SetValue(VersionProperty, value); }
    }

    #region Dependency Property Pathway

    /// <summary>
    /// The underlying data for Version property.
    /// </summary>
    public static readonly DependencyProperty VersionProperty =
        DependencyProperty.Register("Version",
            typeof(FirmwareVersion),
            typeof(FirmwareVersionEditor),
            new FrameworkPropertyMetadata(
                FirmwareVersion.Invalid,
                FrameworkPropertyMetadataOptions.AffectsMeasure,
                new PropertyChangedCallback(OnFirmwareVersionChanged),
                new CoerceValueCallback(OnCoerceFirmwareVesion)
                ),
        new ValidateValueCallback(OnValidateFirmwareVersion)
        );

    /// <summary>
    /// DependencyProperty coercion.
    /// </summary>
    /// <param name="d"></param>
    /// <param name="baseValue"></param>
    /// <returns></returns>
    private static object OnCoerceFirmwareVesion(
        DependencyObject d, object baseValue)
    {
        return baseValue;
    }

    /// <summary>
    /// DependencyProperty validation.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static bool OnValidateFirmwareVersion(object value)
    {
        return true;
    }

    /// <summary>
    /// DependencyProperty change monitoring.
    /// </summary>
    /// <param name="d"></param>
    /// <param name="e"></param>
    private static void OnFirmwareVersionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A null or non-FirmwareVersion value leaves the fields unchanged.
        FirmwareVersion version = e.NewValue as FirmwareVersion;

        if (version != null)
        {
            FirmwareVersionEditor editor = d as FirmwareVersionEditor;

            if (editor != null)
            {
                // The int/uint casts in both directions keep the bit pattern, so -1 becomes
                // 4294967295 here and returns as -1 in UpdateVersion.
                editor.Major = (uint)version.Major;
                editor.Minor = (uint)version.Minor;
                editor.Build = (uint)version.Build;
                editor.ReleaseType = version.Release;
            }
        }
    }
    #endregion

    /// <summary>
    /// The major version.
    /// </summary>
    public uint Major
    {
        get { return _major; }
        set { SetProperty(ref _major, value); }
    }

    /// <summary>
    /// The minor version.
    /// </summary>
    public uint Minor
    {
        get { return _minor; }
        set { SetProperty(ref _minor, value); }
    }

    /// <summary>
    /// The build version.
    /// </summary>
    public uint Build
    {
        get { return _build; }
        set { SetProperty(ref _build, value); }
    }

    /// <summary>
    /// The maturity of the firmware version.
    /// </summary>
    public ReleaseType ReleaseType
    {
        get 
        { 
            return _releaseType; 
        }
        set 
        { 
            SetProperty(ref _releaseType, value); 
        }
    }

    /// <summary>
    /// Create a FirmwareVersion instance based on the current state of the component.
    /// </summary>
    internal void UpdateVersion()
    {
        // Setting Version re-runs OnFirmwareVersionChanged, which writes back the same numbers.
        // SetProperty then raises nothing for them.
        this.Version = new FirmwareVersion((int)Major, (int)Minor, (int)Build, ReleaseType);
    }

    /// <summary>
    /// PropertyChanged event.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Set a property if different. Fires PropertyChanged if so.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="storage"></param>
    /// <param name="value"></param>
    /// <param name="propName"></param>
    /// <returns></returns>
    protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propName = "")
    {
        if (EqualityComparer<T>.Default.Equals(storage, value))
        {
            return false;
        }

        storage = value;
        // These notifications serve bindings to Major, Minor, Build and ReleaseType. Version
        // notifies through its dependency property instead.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        return true;
    }

    #region Commands
    /// <summary>
    /// ICommand interface: adjust version.
    /// </summary>
    public ICommand ExpressionHandlerCommand { get; set; }
    #endregion
}
