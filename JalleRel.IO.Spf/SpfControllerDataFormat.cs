/*
 * Byte order choice; SetControllerDataFormat maps it to TContrFormat by switch and sends any
 * unlisted value as Auto.
 */
namespace JalleRel.IO.Spf
{
	public enum SpfControllerDataFormat
	{
		Auto		= 0,
		LittleEndian	= 1,
		BigEndian	= 2
	}
}
