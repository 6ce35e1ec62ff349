/*
 * Reads a stored snapshot's individual configuration files one per call: the constructor loads the
 * snapshot by id, and each ReadNext call takes the next parameter-group entry, locates its
 * resource by hash and parses its first object.
 */
using System;
using System.Linq;
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Database;

namespace Pritatia.Efi.Database.IO
{
    public class SnaphotReader
    {
        public Snapshot Snapshot { get; }
        private int _currIndex = 0;
        public SnaphotReader(long snapId)
        {
            this.Snapshot  = DatabaseProvider.Instance.GetDatabase<PritatiaUserDb>().GetSnapShot(snapId);
        }

        public IndividualConfigurationFile ReadNext()
        {
            if(_currIndex < Snapshot.IcfHashes.Count)
            {
                // Advancing before the lookup means an unavailable or non-matching entry is
                // skipped for good.
                int condIndex = _currIndex++;
                ParameterGroups parameterGroup = Snapshot.IcfHashes.Keys.ElementAt(condIndex);
                IPritatiaResource resource = LocatorProvider.Instance.GetLocator<ICalibrationLocator>().Locate(Snapshot.IcfHashes[parameterGroup]);
                if(resource.Available)
                {
                    using (var str = resource.Open())
                    {
                        var icf = new PritatiaObjectReader(str).ReadNext() as IndividualConfigurationFile;
                        if (icf != null) return icf;
                    }
                }
            }
            // Null also marks a skipped entry, not only the end.
            return null;
        }
    }
}
