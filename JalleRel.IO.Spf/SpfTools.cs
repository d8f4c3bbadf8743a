/*
 * Converts between byte arrays and structs by their marshaled layout, pinning the array so Marshal
 * can copy straight through its address. The typed memory and table methods of Spf route through
 * these two methods. A size mismatch on input raises FormatDataMismatch, whose text comes from the
 * Spf instance in the container.
 */
using System;
using System.Runtime.InteropServices;
using Evravan.Industrie.LightCore;

namespace JalleRel.IO.Spf {
	//Class to simplify data type conversion.
	public static class SpfTools {
	
		//cast byte array to struct
		public static T ConvertByteArrayToStruct<T> (byte[] data) {
			// The length must equal the marshaled size exactly; an int target, for example, needs
			// exactly 4 bytes.
			int dataSize = Marshal.SizeOf(typeof(T));
			if(dataSize != data.Length) {
				throw new SpfDllException(SpfResultCode.FormatDataMismatch, ContainerProvider.Get().Resolve<Spf>().GetErrorString(SpfResultCode.FormatDataMismatch));
			}
			// Pinning keeps the array from moving while PtrToStructure reads through the raw
			// pointer; Free releases the pin after the copy.
			GCHandle pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
			IntPtr ptr = pinnedData.AddrOfPinnedObject();
			object structOut = Marshal.PtrToStructure(ptr, typeof(T));
			pinnedData.Free();
			return (T)structOut;
		}

		//cast struct to byte array
		public static byte[] ConvertStructToByteArray(object data) {
			// The size comes from the runtime type of data, so a boxed struct yields its own
			// layout size.
			int dataSize = Marshal.SizeOf(data.GetType());
			byte[] byteBuffer = new byte[dataSize];
			GCHandle pinnedData = GCHandle.Alloc(byteBuffer, GCHandleType.Pinned);
			IntPtr ptr = pinnedData.AddrOfPinnedObject();
			Marshal.StructureToPtr(data, ptr, true);
			pinnedData.Free();
			return byteBuffer;
		}
	}
}
