/*
 * Numbers the session message types. Values from 256 up are the error and log notifications;
 * values below cover ending and beginning sessions, parameters, channels, logs and objects.
 */
namespace Pritatia.Efi.HTL.Protocol
{
	public enum SessionMessages: short
	{
		Invalid = 0,
		End = 1,
		Diagnostic = 2,
		BeginUninitialized = 3,
		BeginOpenCal = 4,
		BeginNewCal = 5,
		Duplicate = 6,
		ParameterGet = 7,
		ParameterSet = 8,
		ChannelEnable = 9,
		ChannelFilter = 10,
		LogEnable = 11,
		LogConfigure = 12,
		LogFilter = 13,
		PritatiaObjectGet = 14,
		PritatiaObjectSet = 15,
		Error = 256,
		LogStartedEvent = 257,
		LogStatusEvent = 258,
		LogStoppedEvent = 259
	}
}
