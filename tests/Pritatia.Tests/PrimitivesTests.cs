/*
 * Tests table editing, axis ordering, 2D lookup, unit conversion, scalar customizations, a dialog
 * view model, a bindable calibration parameter, and view-model properties kept in settings. Table
 * edits run between BeginBulkEdit and EndBulkEdit. The tests check both the resulting values and
 * that one bulk edit raises CellsChanged once, with the changed cells and their previous values.
 * Conversions go through ScalarService or SessionBasedScalarService, backed by the shared product
 * and user databases, which is why the class sits in the CoreDatabase collection. SameUnitScalars
 * and MemorySettings implement only the members their tests reach and throw on the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pritatia.Efi;
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Primitives.Parameters.Scalar;
using Pritatia.Efi.Primitives.Tables;
using Pritatia.Efi.Primitives.ViewModels;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.UserSettings;
using Prism.Unity;
using Xunit;

namespace Pritatia.Tests
{
    [Collection("CoreDatabase")]
    public class PrimitivesTests
    {
        /// <summary>
        /// Fills the cells in row-major order: value i goes to row i / cols and column i % cols.
        /// For example, with cols 3, i = 4 lands in [1, 1]. The bulk edit wraps the whole fill.
        /// </summary>
        private static PritatiaTable Table(int rows, int cols, float min, float max, params float[] values)
        {
            var table = new PritatiaTable(rows, cols, Parameters.NONE, min, max);
            table.BeginBulkEdit();
            for (int i = 0; i < values.Length; i++)
            {
                table[i / cols, i % cols].Value = values[i];
            }
            table.EndBulkEdit();
            return table;
        }

        private static float[] Row(PritatiaTable table, int row) => table.GetRowValues(row).Select(c => c.Value).ToArray();

        [Fact]
        public void FillBetweenTwoCellsIsLinear()
        {
            // Starts from row 0, 7, 7, 7, 40 so that the three middle cells have to change.
            var table = Table(1, 5, float.MinValue, float.MaxValue, 0, 7, 7, 7, 40);
            var changes = new List<IEnumerable<FloatTableValue>>();
            table.CellsChanged += c => changes.Add(c);

            table.BeginBulkEdit();
            // Interpolates across the row from column 0 to column 4, with a step of (40 - 0) / 4 =
            // 10.
            table.LinearInterpolation(table.GetRowValues(0), 0, 4);
            table.EndBulkEdit();

            Assert.Equal(new float[] { 0, 10, 20, 30, 40 }, Row(table, 0));
            // The bulk edit raises one event listing the three middle cells; the two endpoints
            // keep their values.
            Assert.Single(changes);
            Assert.Equal(3, changes[0].Count());
        }

        [Fact]
        public void SmoothingSelectedCellsAveragesNeighboursInOneEdit()
        {
            // A 3x3 grid of zeros with 50 in the centre.
            var table = Table(3, 3, float.MinValue, float.MaxValue, 0, 0, 0, 0, 50, 0, 0, 0, 0);
            var changes = new List<IEnumerable<FloatTableValue>>();
            table.CellsChanged += c => changes.Add(c);
            table.SelectedCells.Add(table[1, 1]);

            // BeginBulkEdit yields the selected cells, here only the centre.
            foreach (var cell in table.BeginBulkEdit())
            {
                cell.Smooth();
            }
            table.EndBulkEdit();

            // The centre drops from 50 to 10 and keeps 50 as PreviousValue. Max is recomputed to
            // 10, because the centre was the only nonzero cell.
            Assert.Equal(10f, table[1, 1].Value);
            Assert.Equal(50f, table[1, 1].PreviousValue);
            Assert.Single(changes);
            Assert.Equal(10f, table.Max);
        }

        [Fact]
        public void OffsetOverSelectedCellsIsHeldAtTheTableLimit()
        {
            // The table limits are 0..100.
            var table = Table(1, 4, 0, 100, 50, 60, 90, 95);
            // Adds columns 1 to 3 to the selection and removes nothing. Column 0 is left out and
            // stays at 50.
            table.SelectedCells.AddRemoveRanges(new FloatTableValue[0], new[] { table[0, 1], table[0, 2], table[0, 3] });
            // Offset works without any of the service's databases, so all three are null here.
            var scalars = new ScalarService(null, null, null);

            foreach (var cell in table.BeginBulkEdit())
            {
                cell.Value = scalars.Offset(cell.Value, "+%", -10);
            }
            table.EndBulkEdit();

            // 60 becomes 66 and 90 becomes 99, while 95 would become 104.5 and is held at the
            // table maximum of 100.
            Assert.Equal(new float[] { 50, 66, 99, 100 }, Row(table, 0));
        }

        [Fact]
        public void BulkEditIsUndoneFromThePreviousValuesItReports()
        {
            var table = Table(2, 2, float.MinValue, float.MaxValue, 1, 2, 3, 4);
            List<FloatTableValue> edited = null;
            // The ??= keeps only the first event's cells, so the undo's own CellsChanged does not
            // replace them.
            table.CellsChanged += c => edited ??= c.ToList();
            table.SelectedCells.AddRange(table.Elements);

            foreach (var cell in table.BeginBulkEdit())
            {
                cell.Value *= 10;
            }
            table.EndBulkEdit();
            Assert.Equal(new float[] { 30, 40 }, Row(table, 1));

            table.BeginBulkEdit();
            foreach (var cell in edited)
            {
                // Writes each reported cell's PreviousValue back, inside one bulk edit.
                table.SetValue(cell.Row, cell.Column, cell.PreviousValue, false);
            }
            table.EndBulkEdit();

            Assert.Equal(new float[] { 1, 2 }, Row(table, 0));
            Assert.Equal(new float[] { 3, 4 }, Row(table, 1));
        }

        [Fact]
        public void AxisEditBreakingAscendingOrderIsReinterpolated()
        {
            // A five-column axis with limits 0..100, filled with 0, 10, 20, 30, 40.
            var axis = new Pritatia1DTable(1, 5, Parameters.NONE, 0, 100);
            axis.BeginBulkEdit();
            for (int c = 0; c < 5; c++)
            {
                axis[0, c].Value = c * 10;
            }
            axis.EndBulkEdit();

            // A single assignment outside any bulk edit. 35 is larger than the next cells (20 and
            // 30), so the ascending order breaks.
            axis[0, 1].Value = 35;

            var values = axis.GetValues().Select(v => v.Value).ToArray();
            // The ends and the edited cell keep their values; only the cells in between are
            // redone.
            Assert.Equal(new float[] { 0, 35, 40 }, new[] { values[0], values[1], values[4] });
            // On failure the message lists the axis values.
            Assert.True(values.Zip(values.Skip(1)).All(p => p.First < p.Second), string.Join(",", values));
        }


        [Fact]
        public void VerticalAxisEditKeepsRowZeroLowestAndLooksUpOverIt()
        {
            // A three-row axis with row 0 holding the lowest value.
            var yAxis = new Pritatia1DTable(3, 1, Parameters.NONE, 0, 200) { Orientation = PritatiaTableOrientation.Vertical1D };
            for (int r = 0; r < 3; r++)
            {
                // Fills the rows with 20, 60 and 100.
                yAxis.SetValue(r, 0, 20 + 40 * r, false);
            }

            // 70 still lies between 20 and 100, so the other rows keep their values.
            yAxis[1, 0].Value = 70;

            Assert.Equal(new float[] { 20, 70, 100 }, yAxis.GetValues().Select(v => v.Value).ToArray());
            var xAxis = Table(1, 3, 0, 10000, 1000, 2000, 3000);
            var map = Table(3, 3, 0, 100, 0, 0, 0, 24, 24, 26, 28, 29, 30);
            // y = 80 lies between rows 70 and 100, a fraction of 1/3; x = 2500 lies halfway
            // between 2000 and 3000. Row 1 gives 24 to 26, so 25; row 2 gives 29 to 30, so 29.5.
            // The result is 25 + (29.5 - 25) / 3 = 26.5.
            Assert.Equal(26.5f, TableInterpolator.Lookup2DValue(map, xAxis, yAxis, 3, 3, 3, 3, 2500, 80), 3);
        }

        [Fact]
        public void AirFuelRatioConvertsThroughEachFuelsStoichiometricRatio()
        {
            var productDb = DatabaseProvider.Instance.GetDatabase<PritatiaProductDb>();
            var scalars = new SessionBasedScalarService(null, productDb, null, null);

            // 14.7 gasoline AFR is lambda 1, and lambda 0.85034 × 14.7 gives about 12.5.
            Assert.Equal(1f, scalars.Convert(14.7f, ScalarUnits.GasAFR, ScalarUnits.LambdaAFR), 4);
            Assert.Equal(12.5f, scalars.Convert(0.85034f, ScalarUnits.LambdaAFR, ScalarUnits.GasAFR), 3);
        }

        [Fact]
        public void InchesOfMercuryAreReadAgainstOneAtmosphere()
        {
            var scalars = new ScalarService(DatabaseProvider.Instance.GetDatabase<PritatiaProductDb>(), null, null);

            // Inch-of-mercury readings are offset by one atmosphere: 0 inHg is 101.325 kPa, and 1
            // inHg is 101.325 + 3.386 = 104.711 kPa, in both directions.
            Assert.Equal(101.325f, scalars.Convert(0f, ScalarUnits.InchOfMercury, ScalarUnits.Kilopascal), 2);
            Assert.Equal(0f, scalars.Convert(101.325f, ScalarUnits.Kilopascal, ScalarUnits.InchOfMercury), 2);
            Assert.Equal(104.711f, scalars.Convert(1f, ScalarUnits.InchOfMercury, ScalarUnits.Kilopascal), 2);
            Assert.Equal(1f, scalars.Convert(104.711f, ScalarUnits.Kilopascal, ScalarUnits.InchOfMercury), 2);
            // There is no conversion from a plain number to a pressure. Throws<Exception> matches
            // only the exact type Exception.
            Assert.Throws<Exception>(() => scalars.Convert(1f, ScalarUnits.Number, ScalarUnits.Kilopascal));
        }

        [Fact]
        public void CustomFormatIsStoredAndClearedAgain()
        {
            // The user database stores the per-parameter customizations that SetScalarFormat
            // writes.
            var scalars = new ScalarService(DatabaseProvider.Instance.GetDatabase<PritatiaProductDb>(), DatabaseProvider.Instance.GetDatabase<PritatiaUserDb>(), null);
            var parameter = Parameters.PARAM_GLOBAL_SPARK_PRESENT;

            scalars.SetScalarFormat(parameter, "F1");
            Assert.Equal("F1", scalars.GetCustomizations(parameter).Format);
            // Passing null removes the custom format, so GetCustomizations reports none again.
            scalars.SetScalarFormat(parameter, null);
            Assert.Null(scalars.GetCustomizations(parameter).Format);
        }

        [Fact]
        public void SimpleInputDialogReturnsItsPairsAsItWasGivenThem()
        {
            var dialog = new Pritatia.Efi.Controls.Dialogs.SimpleInputViewModel(new UnityContainerExtension());
            Prism.Services.Dialogs.IDialogResult result = null;
            dialog.RequestClose += r => result = r;
            var parameters = new Prism.Services.Dialogs.DialogParameters();
            // Labels ("lk") and values ("vk") are comma-separated lists, paired by position.
            parameters.Add("lk", "Name,Lane");
            parameters.Add("vk", "Test,2");

            dialog.OnDialogOpened(parameters);
            // Entry 1 is the second pair, Lane, changed from 2 to 3.
            dialog.PropertyCollection[1].Value = "3";
            dialog.OnOk();

            Assert.Equal(Prism.Services.Dialogs.ButtonResult.OK, result.Result);
            Assert.Equal("Name,Lane", result.Parameters.GetValue<string>("lk"));
            // OK hands back the labels unchanged and the values joined with commas again.
            Assert.Equal("Test,3", result.Parameters.GetValue<string>("vk"));
        }

        /// <summary>
        /// Units are left as they are; the scalar carries no customizations.
        /// </summary>
        private sealed class SameUnitScalars : IScalarService
        {
            public IEnumerable<UnitItem> GetSupportedUnits(ScalarTypes scalarType) => new UnitItem[0];
            public ScalarProperties GetCustomizations(Parameters paramId) => null;
            public float Convert(float value, ScalarUnits fromUnit, ScalarUnits toUnit) => value;
            /// <summary>
            /// Every remaining member throws NotSupportedException, so a call the test did not plan
            /// for makes it fail.
            /// </summary>
            public IEnumerable<UnitClassItem> GetUnitTypes() => throw new NotSupportedException();
            public UnitItem GetUnitItem(Parameters paramId) => throw new NotSupportedException();
            public UnitItem GetUnitItem(ScalarUnits unit) => throw new NotSupportedException();
            public IEnumerable<KeyValuePair<ScalarTypes, ScalarUnits>> GetGlobalTypes() => throw new NotSupportedException();
            public void SetUnitTypeDefaults(IEnumerable<KeyValuePair<ScalarTypes, ScalarUnits>> pairs) => throw new NotSupportedException();
            public bool IsAnyParameterUnitCustomized(ScalarTypes scalarType) => throw new NotSupportedException();
            public void ClearCustomizations(ScalarTypes scalarType) => throw new NotSupportedException();
            public void ClearCustomizations() => throw new NotSupportedException();
            public void ClearCustomizations(Parameters paramId) => throw new NotSupportedException();
            public ScalarUnits GetCustomUnits(Parameters paramId, ScalarUnits defaultUnit) => throw new NotSupportedException();
            public string GetCustomFormat(Parameters paramId, string defaultFormat) => throw new NotSupportedException();
            public void SetScalarUnits(Parameters paramId, ScalarUnits units) => throw new NotSupportedException();
            public void SetScalarFormat(Parameters paramId, string format) => throw new NotSupportedException();
            public string Format(Parameters paramId, object ecuValue, out object convertedValue) => throw new NotSupportedException();
            public string GetScalarFormatString(Parameters paramId, out ScalarUnits fromUnit, out ScalarUnits targetUnit) => throw new NotSupportedException();
            public float Offset(float value, string offsetType, float offsetValue) => throw new NotSupportedException();
            public uint Convert(uint value, ScalarUnits fromUnit, ScalarUnits toUnit) => throw new NotSupportedException();
            public object Convert(object value, ScalarUnits fromUnit, ScalarUnits toUnit) => throw new NotSupportedException();
        }

        [Fact]
        public void FloatParameterChangeIsWrittenAnnouncedAndUndone()
        {
            var htt = CoreIoTests.ReadTable();
            // A new calibration over ReadTable's table; its Fuel region starts zeroed, so the
            // first old value is 0.
            var cal = new CalibrationInstance(new Calibration(), htt, new TranslationTableStreamProvider(htt));
            // DbId 0x1234 is the Float parameter at Fuel offset 20 in ReadTable.
            var scalar = new ScalarParameter { DbId = 0x1234u, Id = (Parameters)0x1234u, Type = ScalarTypes.Pressure, Unit = ScalarUnits.Kilopascal };
            // ViewKey "v" comes back as the key in every ValueChanged event.
            var bindable = new BindableFloatParameter(new SameUnitScalars(), scalar, null) { CalInstance = cal, ViewKey = "v" };
            var raised = new List<(object Old, object New, string Key)>();
            bindable.ValueChanged += (s, o, n, k) => raised.Add((o, n, k));
            BaseParameterChangedArguments last = null;
            // last always holds the most recent change, here the one from 50 to 80.
            cal.Parameters.ParameterChanged += a => last = a;

            bindable.Value = 50f;
            bindable.Value = 80f;

            Assert.Equal(80f, cal.Parameters.ReadPritatiaFloat(0x1234u));
            // Each event carries the old value, the new value and the view key.
            Assert.Equal(new[] { ((object)0f, (object)50f, "v"), (50f, 80f, "v") }, raised);

            // Undoing the 50-to-80 change restores 50 in both the bindable and the calibration
            // bytes.
            bindable.Undo(last);

            Assert.Equal(50f, bindable.Value);
            Assert.Equal(50f, cal.Parameters.ReadPritatiaFloat(0x1234u));
        }

        /// <summary>
        /// Settings held in memory, as ISettings hands them over.
        /// </summary>
        private sealed class MemorySettings : ISettings
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            /// <summary>
            /// TryGet succeeds only when a value is stored under the name and is an instance of the
            /// requested type.
            /// </summary>
            public bool TryGet(string name, Type t, out object value) => Values.TryGetValue(name, out value) && t.IsInstanceOfType(value);
            /// <summary>
            /// Set&lt;T&gt; overwrites any earlier value under the same name.
            /// </summary>
            public void Set<T>(string name, T value) => Values[name] = value;
            /// <summary>
            /// Every other member throws, so only TryGet and Set&lt;T&gt; are expected to be
            /// called.
            /// </summary>
            public PritatiaUUID Get(string name, PritatiaUUID defaultId) => throw new NotSupportedException();
            public string Get(string name, string defaultStr = "") => throw new NotSupportedException();
            public int Get(string name, int defaultInt = 0) => throw new NotSupportedException();
            public bool Get(string name, bool defaultBool = false) => throw new NotSupportedException();
            public double Get(string name, double defaultBool = 0.0) => throw new NotSupportedException();
            public T Get<T>(string name) => throw new NotSupportedException();
            public T Get<T>(string name, T defaultValue) => throw new NotSupportedException();
            public bool TryGet<T>(string name, out T value) => throw new NotSupportedException();
            public void Set(string name, PritatiaUUID id) => throw new NotSupportedException();
            public void Set(string name, string str) => throw new NotSupportedException();
            public void Set(string name, int anInt) => throw new NotSupportedException();
            public void Set(string name, bool aBool) => throw new NotSupportedException();
            public void Set(string name, double aDouble) => throw new NotSupportedException();
        }

        private sealed class ChartScreen : PersistentPropertiesViewModel
        {
            public ChartScreen(Prism.Ioc.IContainerExtension ioc) : base(ioc) { }

            private int _zoom = 1;
            /// <summary>
            /// Zoom has no explicit key and defaults to 1.
            /// </summary>
            [PersistentProperty]
            public int Zoom { get => _zoom; set => SetPersistentProperty(ref _zoom, value); }

            private string _mode;
            /// <summary>
            /// Mode uses the key "prims.mode" and defaults to "auto".
            /// </summary>
            [PersistentProperty("prims.mode", "auto")]
            public string Mode { get => _mode; set => SetPersistentProperty(ref _mode, value); }
        }

        [Fact]
        public void PersistentPropertiesAreSavedAndRestoredThroughSettings()
        {
            var settings = new MemorySettings();
            var ioc = new UnityContainerExtension();
            // The view model looks up its ISettings through the container it is given.
            ioc.RegisterInstance(typeof(ISettings), settings);

            var first = new ChartScreen(ioc);
            // The default is applied on construction without writing anything to settings.
            Assert.Equal("auto", first.Mode);
            Assert.Empty(settings.Values);
            // Setting the property stores it at once.
            first.Zoom = 3;

            // A new instance on the same settings reads the stored 3 back.
            var second = new ChartScreen(ioc);
            Assert.Equal(3, second.Zoom);
            // Only Zoom was stored, because Mode was never set. Its default key is
            // "Pritatia.Efi.Primitives." plus the type's full name plus ".Zoom", and the full name
            // of a nested class contains a '+'.
            Assert.Equal("Pritatia.Efi.Primitives." + typeof(ChartScreen) + ".Zoom", settings.Values.Keys.Single());
        }
    }
}
