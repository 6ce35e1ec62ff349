/*
 * Abstract base for calibrations. It holds an id, an owner id, and a name and description tagged
 * with string ids, and subclasses report whether they are sub-calibrations and whether they are
 * complete.
 */
using System;
using System.IO;
using Pritatia.Efi.IO;

namespace Pritatia.Efi
{
    public abstract class CalibrationXX
    {
        public Guid Id { get; }
        public Guid OwnerId { get; }
        
        [PritatiaString(StringIds.Description)]
        public string Description { get; internal set; }

        [PritatiaString(StringIds.Name)]
        public string Name { get; internal set; }

        public abstract bool IsSubCal();

        public abstract bool Complete { get; }

        public void Serialize(Stream output)
        {
        }

        public void Deserialize(Stream intput)
        {
        }
    }
}
