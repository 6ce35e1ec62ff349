/*
 * Assigns a code to each product. Two negative markers take -2 and -1, the main list counts up
 * from 0 in declaration order, and the top three members take 0xfffd to 0xffff. Several names
 * alias Invalid (0xffff) or 0, so a test against Any or None also matches Invalid, and reordering
 * the list shifts every later code.
 */
namespace Pritatia.Efi.Sdk
{
	public enum Products
	{
		Invalid32 = -2,
		TestProduct32 = -1,
		Hp = 0,
		Dominator,
		SniperTbi,
		DigitalDash,
		ProDash12,
		ProDash686,
		ProDash7,
		NosMini,
		Egt1Channel,
		Egt4Channel,
		Egt8Channel,
		TerminatorX,
		TerminatorXMax,
		CanBridge,
		TransControl,
		TransControlGM6,
		MsdCdi8,
		CanIo,
		NtkWbO2,
		Inj8Ph,
		Gdi,
		WAFR4,
		Relay4Channel,
		Sniper2Tbi,
		Refi,
		TermX2ConnGen2,
		TermX4ConnGen2,
		// Modules found over CAN (004 comms).
		GdiDisplay,
		CAN_DiagnosticTool,
		FlatTwin2,
		InlineFour2,
		InlineFourV3,
		OmniV1,
		OmniV1Hardened,
		OmniV3,
		MicroNos,
		MicroNosMini2,
		MiniEcu,
		MiniEcuV3,
		MiniNosInjectionV3,
		MiniNosInjectionV4,
		MiniNosInjectionV5,
		MiniNosV1,
		MiniNosV2,
		NostradamusEcu,
		ProMicroEcuV2,
		TestProduct = 0xfffd,
		NextGenDesktop,
		Invalid,
		Unknown = Invalid,
		Any = Invalid,
		Unset = Invalid,
		Orion500 = Hp,
		None = Invalid,
		NoProduct = Invalid,
		BASE = Hp,
	}
}
