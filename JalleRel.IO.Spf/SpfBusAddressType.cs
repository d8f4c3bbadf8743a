/*
 * Bus address width; Spf.SetBusAddress maps it by switch, because FourBytes is 3 here but 4
 * natively.
 */
namespace JalleRel.IO.Spf
{
	public enum SpfBusAddressType
	{
		None		            = 0,
		OneByte		            = 1,
		TwoBytes	            = 2,
		FourBytes	            = 3
	}
}
