/*
 * Declares two contracts: a settable loaded percentage, and a translator that accepts Record
 * instances.
 */
using Pritatia;
using Pritatia.Efi;
using Pritatia.Efi.Datalog;
using Pritatia.Efi.IO;
using Pritatia.Efi.Resources;

namespace Pritatia.Efi.Datalog.IO;

public interface ILoadingStatus {
	int PercentLoaded { get; set; }
}

interface IRecordTranslator {
	/// <summary>
	/// A settable flag; what it changes is left to each implementation.
	/// </summary>
	bool IgnoreTranslationErrors { get; set; }
	void Translate(Record rec);
}
