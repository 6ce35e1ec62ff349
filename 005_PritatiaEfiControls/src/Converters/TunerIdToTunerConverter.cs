/*
 * Resolves a PritatiaUUID into a Tuner by deserializing it from a database. It returns null when
 * no database is available or nothing is found. The converter is one-way.
 */
using System;
using System.Windows;
using System.Globalization;

using Pritatia.Efi.Database;

using Prism.Ioc;

namespace Pritatia.Efi.Controls.Converters
{
	public class TunerIdToTunerConverter : BaseContainerConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A value that is not a PritatiaUUID is looked up as PritatiaUUID.Empty.
			var tunerId = value as PritatiaUUID ?? PritatiaUUID.Empty;

            PritatiaDatabase db;
            // The container takes precedence: when IOCContainer is set, PritatiaUserDb is resolved
            // from it and the converter parameter is ignored. Otherwise the parameter must itself
            // be a PritatiaDatabase.
            if (IOCContainer != null)
                db = IOCContainer.Resolve<PritatiaUserDb>();
            else
                db = parameter as PritatiaDatabase;

            if (db != null)
            {
                var tuner = db.Deserialize<Tuner>(tunerId);
                if (tuner != null)
                    return tuner;
            }

			return null;
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		protected override Freezable CreateInstanceCore()
		{
			return new TunerIdToTunerConverter();
		}
	}
}
