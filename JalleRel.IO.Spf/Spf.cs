using System;

namespace JalleRel.IO.Spf {

	//This is the SPF class with all the interface ability.
	public class Spf : IDisposable {

		private IntPtr spfptr = IntPtr.Zero;
		private IntPtr slptr  = IntPtr.Zero;

		//constructor
		public Spf() {
			// Both native handles are created here and released by Dispose, or else by the finalizer
			// when the instance is collected.
			spfptr = UnsafeSpf.Create();
			slptr = UnsafeSpf.CreateSL();
		}
	
		//destructor
		~Spf() {
			// The handles are released in the reverse order of creation and then cleared to zero.
			UnsafeSpf.Destroy(spfptr);
			UnsafeSpf.DestroySL(slptr);
			spfptr = IntPtr.Zero;
			slptr = IntPtr.Zero;
		}

		//releases the native handles now; a second call does nothing
		public void Dispose() {
			if(spfptr != IntPtr.Zero) {
				UnsafeSpf.Destroy(spfptr);
				UnsafeSpf.DestroySL(slptr);
				spfptr = IntPtr.Zero;
				slptr = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}

		//set the port to communicate over
		public virtual void SetComPort(int comPort, int baudRate, int timeOut) {
			SpfResultCode result;
			UnsafeSpf.TSettingsCOM comSettings;
			comSettings.ComPort=comPort;
			comSettings.Baud=baudRate;
			comSettings.RecTimeout=timeOut;
			result = UnsafeSpf.SetKomPort(spfptr,UnsafeSpf.TPortTyp.eCOMport, ref comSettings);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//set the port to communicate over
		public virtual void SetTcpIp(string host, uint port, int timeOut) {
            SpfResultCode result;
			UnsafeSpf.TSettingsTCP tcpSettings;
			tcpSettings.Host=host;
			tcpSettings.Port=port;
			tcpSettings.RecTimeout=timeOut;
			result = UnsafeSpf.SetKomPort(spfptr,UnsafeSpf.TPortTyp.eTCPIPport, ref tcpSettings);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//set the controller data format
		public virtual void SetControllerDataFormat(SpfControllerDataFormat format) {
			SpfResultCode result;
			UnsafeSpf.TContrFormat dformat = UnsafeSpf.TContrFormat.eCDF_Auto;
			switch(format) {
				case SpfControllerDataFormat.LittleEndian:
					dformat = UnsafeSpf.TContrFormat.eCDF_LittleEndian;
					break;
				case SpfControllerDataFormat.BigEndian:
					dformat = UnsafeSpf.TContrFormat.eCDF_BigEndian;
					break;
				default:
					dformat = UnsafeSpf.TContrFormat.eCDF_Auto;
					break;
			}
			result = UnsafeSpf.SetContrDataFormat(spfptr, dformat);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//set the bus address type
		public virtual void SetBusAddress(SpfBusAddressType addressType, byte[] address) {
			SpfResultCode result;
			UnsafeSpf.TBusAdrType type = UnsafeSpf.TBusAdrType.eBA_NoAdr;
			// The native side reads a fixed 4 bytes, so any bytes the caller does not supply stay
			// zero.
			byte[] addr_arr = new byte[4];
			int i;
			switch(addressType) {
				case SpfBusAddressType.None:
					type = UnsafeSpf.TBusAdrType.eBA_NoAdr;
					break;
				case SpfBusAddressType.OneByte:
					type = UnsafeSpf.TBusAdrType.eBA_1Byte;
					if(address.Length<1) {
						throw new ArgumentException("Not enough address bytes for selected bus-address-type.");
					}
					break;
				case SpfBusAddressType.TwoBytes:
					type = UnsafeSpf.TBusAdrType.eBA_2Byte;
					if(address.Length<2) {
						throw new ArgumentException("Not enough address bytes for selected bus-address-type.");
					}
					break;
				case SpfBusAddressType.FourBytes:
					type = UnsafeSpf.TBusAdrType.eBA_4Byte;
					if(address.Length<4) {
						throw new ArgumentException("Not enough address bytes for selected bus-address-type.");
					}
					break;
			}
			// This copies every byte the caller passes, so an address longer than 4 bytes throws
			// IndexOutOfRangeException, and a null address throws even for None.
			for(i=0; i<address.Length; i++) {
				addr_arr[i] = address[i];
			}
			result = UnsafeSpf.SetBusAdr(spfptr, type, addr_arr);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//login into controller
		public virtual void Login(string password) {
			SpfResultCode result = UnsafeSpf.Login(spfptr, password);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//set online or offline automatically on need
		public virtual void AutoOnline(bool on) {
            SpfResultCode result = UnsafeSpf.AutoOnline(spfptr, on);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//go online
		public virtual void Online() {
            SpfResultCode result = UnsafeSpf.Online(spfptr);
            if(result != SpfResultCode.Ok)
			{
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//go offline
		public virtual void Offline() {
            SpfResultCode result = UnsafeSpf.Offline(spfptr);
            if(result != SpfResultCode.Ok)
			{
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//check if online
		public virtual bool IsOnline() {
			return UnsafeSpf.IsOnline(spfptr);
		}

		//send out message and receive an answer
		public virtual void TransmitMessage(SpfMsg inMsg, out SpfMsg outMsg) {
			SpfResultCode result;
											//declare message object
			UnsafeSpf.TspfMsg msg = UnsafeSpf.TspfMsg.New();
											//fill up object
			msg.Cmd = inMsg.Command;
			msg.DataLen = inMsg.Length;
			// The indexer checks bounds against inMsg.Length, so Length must not be larger than
			// the message's data array.
			for(byte i=0; i<inMsg.Length; i++) {
				msg.Data[i] = inMsg[i];
			}
											//transmit/recieve
			result = UnsafeSpf.SendRecMsg(spfptr,ref msg);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
			// The reply reuses the same struct, so DataLen and Data now hold the answer instead of
			// the request.
			outMsg = new SpfMsg(msg.DataLen);
			outMsg.Command = msg.Cmd;
			for(byte i = 0; i<msg.DataLen;i++) {
				outMsg[i] = msg.Data[i];
			}
		}

		//read from memory page (lowlevel, should not be used directly)
		public virtual byte[] ReadMemory(SpfMemoryPage page, byte adr, byte length) {
			SpfMsg inMsg = new SpfMsg(2);
			inMsg.Command = 0;
			inMsg[0] = adr;
			// The page sits in the top two bits and length-1 in the low six bits. For example, Ram
			// with 4 bytes gives 0x40|0x03 = 0x43.
			inMsg[1] = (byte)((byte)page | (byte)(length-1));
			SpfMsg outMsg;
			TransmitMessage(inMsg, out outMsg);
			// A reply shorter than the requested length is treated as no answer, while a longer
			// reply is returned whole.
			if(outMsg.Length<length) {
				throw new SpfDllException(SpfResultCode.NoAnswer);
			}
			else {
				byte[] data = new byte[outMsg.Length];
				outMsg.CopyTo(data, 0);
				return data;
			}
		}

		//read from memory page (lowlevel, should not be used directly)
		public virtual byte[] ReadMemory(SpfMemoryPage page, ushort adr, byte length) {
			SpfMsg inMsg = new SpfMsg(3);
			inMsg.Command = 4;
			// The 16-bit address is sent big-endian, so 0x1234 is sent as 0x12 followed by 0x34.
			inMsg[0] = (byte)(adr >>8);
			inMsg[1] = (byte)adr;
			inMsg[2] = (byte)((byte)page | (byte)(length-1));
			SpfMsg outMsg;
			TransmitMessage(inMsg, out outMsg);
			if(outMsg.Length<length) {
				throw new SpfDllException(SpfResultCode.NoAnswer);
			}
			else {
				byte[] data = new byte[outMsg.Length];
				outMsg.CopyTo(data, 0);
				return data;
			}
		}

		//read from memory page with type cast
		public virtual T ReadMemory<T>(SpfMemoryPage page, byte adr) {
			// The struct size is truncated to a byte, so T must be between 1 and 64 bytes to fit
			// in the length field.
			byte size = (byte)System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
			byte[] data = this.ReadMemory(page, adr, size);
			return SpfTools.ConvertByteArrayToStruct<T>(data);
		}

		//read from memory page with type cast
		public virtual T ReadMemory<T>(SpfMemoryPage page, ushort adr) {
			byte size = (byte)System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
			byte[] data = this.ReadMemory(page, adr, size);
			return SpfTools.ConvertByteArrayToStruct<T>(data);
		}


		//write to memory page (lowlevel, should not be used directly)
		public virtual void WriteMemory(SpfMemoryPage page, byte adr, byte[] data) {
			// Command 1 writes with an 8-bit address and command 5 with a 16-bit one. The same
			// length encoding as the reads applies, so data must hold 1 to 64 bytes.
			SpfMsg inMsg = new SpfMsg((byte)(2+data.Length));
			inMsg.Command = 1;
			inMsg[0] = adr;
			inMsg[1] = (byte)((byte)page | (byte)(data.Length-1));
			for(byte i=0; i<data.Length; i++) {
				// The cast to byte is needed because the indexer takes a byte index.
				inMsg[(byte)(2+i)] = data[i];
			}
			SpfMsg outMsg;
			TransmitMessage(inMsg, out outMsg);
		}

		//write to memory page (lowlevel, should not be used directly)
		public virtual void WriteMemory(SpfMemoryPage page, ushort adr, byte[] data) {
			SpfMsg inMsg = new SpfMsg((byte)(3+data.Length));
			inMsg.Command = 5;
			inMsg[0] = (byte)(adr >>8);
			inMsg[1] = (byte)adr;
			inMsg[2] = (byte)((byte)page | (byte)(data.Length-1));
			for(byte i=0; i<data.Length; i++) {
				inMsg[(byte)(3+i)] = data[i];
			}
			SpfMsg outMsg;
			TransmitMessage(inMsg, out outMsg);
		}

		//write to memory page with any kind of data
		public virtual void WriteMemory(SpfMemoryPage page, byte adr, object data) {
			this.WriteMemory(page, adr, SpfTools.ConvertStructToByteArray(data));
		}

		//write to memory page with any kind of data
		public virtual void WriteMemory(SpfMemoryPage page, ushort adr, object data) {
			this.WriteMemory(page, adr, SpfTools.ConvertStructToByteArray(data));
		}

		//read from an SPF index
		public virtual byte[] ReadTable(ushort index) {
			SpfResultCode result;
											//declare data container
			UnsafeSpf.TspfData data = UnsafeSpf.TspfData.New();
											//read	
			result = UnsafeSpf.RdTable(spfptr, index, ref data);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
			byte[] retData = new byte[data.DataLen];
			Array.Copy(data.Data, 0, retData, 0, data.DataLen);
			return retData;
		}

		//read from an SPF index (for controllers)
		public virtual byte[] ReadTable(byte index, byte[] data) {
											//declare message object
			SpfMsg inMsg = new SpfMsg((byte)(1+data.Length));
											//fill up object
			inMsg.Command = 2;
			inMsg[0] = index;
			for(byte i=0; i<data.Length; i++) {
				inMsg[(byte)(i+1)] = data[i];
			}
											//transmit/receive
			SpfMsg outMsg;
			this.TransmitMessage(inMsg, out outMsg);
			byte[] retData = new byte[outMsg.Length];
			outMsg.CopyTo(retData, 0);
			return retData;
		}

		//write to an SPF index
		public virtual void WriteTable(ushort index, byte[] data) {
			SpfResultCode result;
											//declare data container
			UnsafeSpf.TspfData spfData = UnsafeSpf.TspfData.New();
			// Data longer than MAX_SPF_DATA (251) makes Array.Copy throw, and a length that does
			// not fit is truncated by the byte cast.
			spfData.DataLen = (byte)data.Length;
			Array.Copy(data, 0, spfData.Data, 0, data.Length);
											//write	
			result = UnsafeSpf.WrTable(spfptr, index, ref spfData);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//write to an SPF index with return value
		public virtual byte[] WriteReadTable(ushort index, byte[] data) {
			SpfResultCode result;
											//declare data container
			UnsafeSpf.TspfData spfData = UnsafeSpf.TspfData.New();
			spfData.DataLen = (byte)data.Length;
			Array.Copy(data, 0, spfData.Data, 0, data.Length);
											//write/read	
			result = UnsafeSpf.WrRdTable(spfptr, index, ref spfData);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
			data = new byte[spfData.DataLen];
			Array.Copy(spfData.Data, 0, data, 0, spfData.DataLen);
			return data;
		}


		//read from an SPF index with type cast
		public virtual T ReadTable<T>(ushort index) {
			byte[] data = this.ReadTable(index);
			int dataSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
			// Extra trailing bytes are dropped so the result fits T, while too few bytes is a
			// format mismatch.
			if(data.Length == dataSize) {
				return SpfTools.ConvertByteArrayToStruct<T>(data);
			}
			else if(data.Length > dataSize) {
				byte[] newBytes = new byte[dataSize];
				Array.Copy(data, 0, newBytes, 0, dataSize);
				return SpfTools.ConvertByteArrayToStruct<T>(newBytes);
			}
			else {
				throw new SpfDllException(SpfResultCode.FormatDataMismatch, GetErrorString(SpfResultCode.FormatDataMismatch));
			}
		}

		//read from an SPF index (for controllers) with type cast
		public virtual T ReadTable<T>(byte index, object data) {
			byte[] dataOut = this.ReadTable(index, SpfTools.ConvertStructToByteArray(data));
			int dataSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
			if(dataOut.Length == dataSize) {
				return SpfTools.ConvertByteArrayToStruct<T>(dataOut);
			}
			else if(dataOut.Length > dataSize) {
				byte[] newBytes = new byte[dataSize];
				Array.Copy(dataOut, 0, newBytes, 0, dataSize);
				return SpfTools.ConvertByteArrayToStruct<T>(newBytes);
			}
			else {
				throw new SpfDllException(SpfResultCode.FormatDataMismatch, GetErrorString(SpfResultCode.FormatDataMismatch));
			}
		}

		//write to an SPF index with type cast
		public virtual void WriteTable(ushort index, object data) {
			this.WriteTable(index, SpfTools.ConvertStructToByteArray(data));
		}

		//write to an SPF index with return value with type cast
		public virtual T WriteReadTable<T>(ushort index, object data) {
			byte[] dataOut = this.WriteReadTable(index, SpfTools.ConvertStructToByteArray(data));
			int dataSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
			if(dataOut.Length == dataSize) {
				return SpfTools.ConvertByteArrayToStruct<T>(dataOut);
			}
			else if(dataOut.Length > dataSize) {
				byte[] newBytes = new byte[dataSize];
				Array.Copy(dataOut, 0, newBytes, 0, dataSize);
				return SpfTools.ConvertByteArrayToStruct<T>(newBytes);
			}
			else {
				throw new SpfDllException(SpfResultCode.FormatDataMismatch, GetErrorString(SpfResultCode.FormatDataMismatch));
			}
		}

		//get the error string from an error
		public string GetErrorString(SpfResultCode err) {
			System.Text.StringBuilder str = new System.Text.StringBuilder(UnsafeSpf.MAX_ERRSTR_SIZE);
			UnsafeSpf.GetErrStr(spfptr, err, str);
			return str.ToString();
		}

		//initialize the save login automatically
		public virtual void SLAutoInit() {
			SpfResultCode result = UnsafeSpf.SLAutoInit(slptr, spfptr);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
		}

		//save login for a controller
		public virtual void SLSaveLogin(SpfController controller, SpfLoginLevel level, byte[] address) {
			// The cast relies on SpfController and SpfLoginLevel having the same numeric values as
			// the native enums.
			SpfResultCode result = UnsafeSpf.SLSaveLogin(slptr, spfptr, (UnsafeSpf.TWR_uc)controller, (UnsafeSpf.TWR_LoginLevel)level, address);
			if(result != SpfResultCode.Ok) {
				throw new SpfDllException(result, GetErrorString(result));
			}
		}
	}
}
