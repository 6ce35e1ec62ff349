using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;
using System;

namespace Pritatia.Efi.Primitives.Parameters.Scalar
{
    public class SessionBasedScalarService : ScalarService, IDisposable
    {
        /// <summary>
        /// The stoichiometric value follows the session's BankAfrTargetMap1 parameter. Without an
        /// accessor it stays fixed at 1.
        /// </summary>
        private IParameterAccessor? _parameterAccessor;
        private float _currentStoich;

        public float CurrentStoich => _currentStoich;

        public SessionBasedScalarService(IParameterAccessor? parameterAccessor, Database.PritatiaProductDb productDb, Database.PritatiaUserDb userDb, IPritatiaLogger? logger) : base(productDb, userDb, logger)
        {
            _parameterAccessor = parameterAccessor;
            if (_parameterAccessor != null)
            {
                _parameterAccessor.ParameterChanged += OnParameterChanged;
                RefreshStoichValue();
            }
            else
            {
                _currentStoich = 1;
            }
        }

        private void OnParameterChanged(BaseParameterChangedArguments args)
        {
            if (args.Record.Parameter == Sdk.Parameters.BankAfrTargetMap1)
            {
                // A float in the change event is used directly. Any other change to this parameter
                // re-reads it from the accessor.
                if (args is ParameterChangedArguments valueChangedArgs && valueChangedArgs.NewValue is float)
                {
                    _currentStoich = (float)valueChangedArgs.NewValue;
                    return;
                }
                RefreshStoichValue();
            }
        }

        private void RefreshStoichValue()
        {
            if (_parameterAccessor == null)
            {
                return;
            }
            try
            {
                _currentStoich = _parameterAccessor.ReadPritatiaFloat(Sdk.Parameters.BankAfrTargetMap1);
            }
            catch (Exception ex)
            {
                // If the read fails, the value falls back to 1, the same value as the LambdaAFR
                // unit.
                _currentStoich = 1;
                _logger.Error("refresh stoich:" + ex.Message + " - set to default fuel");
            }
        }

        public override float Convert(float value, ScalarUnits fromUnit, ScalarUnits toUnit)
        {
            // The base conversion is tried first. AFR handling only runs when the unit library has
            // no mapping for these units.
            if (TryConvert(value, fromUnit, toUnit, out var convertedValue, out var targetPritatiaType))
            {
                return convertedValue;
            }
            if (targetPritatiaType == ScalarTypes.AirFuelRatio)
            {
                var from = GetUnitItem(fromUnit);
                // The AFR is scaled through the ratio, e.g. 14.7 GasAFR becomes 14.7 / 14.7 ×
                // 6.42 = 6.42 MethanolAFR. Both units must be AFR units, or GetStoich throws
                // ArgumentException. If the session stoich is 0, this divides by zero.
                if (from != null && from.Type == ScalarTypes.AirFuelRatio)
                {
                    // We are converting from actual AFR to stoich
                    return value / GetStoich(fromUnit) * GetStoich(toUnit);
                }
            }
            // Don't have unit class conversions that include VVT, RPM, etc So try to let this log and bad things happen
            throw new Exception($"No conversion function found:{fromUnit} -> {toUnit}|{targetPritatiaType}");
        }

        private float GetStoich(ScalarUnits unit)
        {
            switch (unit)
            {
                case ScalarUnits.LambdaAFR:
                    return 1.0f;
                case ScalarUnits.GasAFR:
                    return 14.7f;
                case ScalarUnits.E85AFR:
                    return 9.765f;
                case ScalarUnits.MethanolAFR:
                    return 6.42f;
                case ScalarUnits.CustomAFR:
                    return this._currentStoich;
                default:
                    throw new ArgumentException("unit is not an AFR unit");
            }
        }
        /// <summary>
        /// Unsubscribing from ParameterChanged stops the accessor from keeping this service alive
        /// and from calling it after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_parameterAccessor != null)
            {
                _parameterAccessor.ParameterChanged -= OnParameterChanged;
            }
            _parameterAccessor = null;
        }
    }
}
