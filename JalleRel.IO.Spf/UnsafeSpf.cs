/*
 * Declares the native entry points and the structs and enums marshaled to them. Spf creates one
 * protocol handle with Create and one login handle with CreateSL, passes them to the other calls,
 * and releases them with Destroy and DestroySL. Most functions return SpfResultCode. Data moves in
 * fixed-size structs whose inline arrays must be allocated through their New methods before a
 * call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using JalleRel.IO.Spf;

namespace JalleRel.IO.Spf {
	//The following are the unsafe/unsecure bindings to SPF interface
	internal static class UnsafeSpf {

		// Constants for MaxValues
		public const int MAX_SPF_DATA        = 251;
		/// <summary>
		/// Capacity of the StringBuilder that GetErrorString hands to GetErrStr for the message
		/// text.
		/// </summary>
		public const int MAX_ERRSTR_SIZE     = 50;
		public const int SLAVEBIT            = 128;
		/// <summary>
		/// The TCP host field reserves one extra byte, so at most 40 characters fit before the
		/// terminator.
		/// </summary>
		public const int MAXHOSTLEN          = 40;
		
		#region DLLImport
		/// <summary>
		/// Returns the handle that the other protocol calls take; with CharSet.Ansi and
		/// ExactSpelling false, the runtime also tries an entry name ending in A.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr Create(); 

		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern void Destroy(IntPtr spfptr);

		/// <summary>
		/// A separate handle for the saved-login calls, which also take the protocol handle.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CreateSL();

		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern void DestroySL(IntPtr slptr);

		/// <summary>
		/// The StringBuilder travels as an ANSI buffer that the native side fills; its capacity
		/// sets the room available.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode GetErrStr(IntPtr spfptr, SpfResultCode err, StringBuilder str);

		/// <summary>
		/// Two overloads share one entry point; the port type tells the native side which settings
		/// layout the reference points to.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode SetKomPort(IntPtr spfptr, TPortTyp portTyp, ref TSettingsCOM settings);

		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode SetKomPort(IntPtr spfptr, TPortTyp portTyp, ref TSettingsTCP settings);

		/// <summary>
		/// Spf.SetBusAddress passes a 4-byte buffer here, copying shorter addresses into its start.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode SetBusAdr(IntPtr spfptr, TBusAdrType type, [MarshalAs(UnmanagedType.LPArray, SizeConst=4)]byte[] adr);

		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode SetContrDataFormat(IntPtr spfptr, TContrFormat dformat);

		/// <summary>
		/// A bool argument marshals by default as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode AutoOnline(IntPtr spfptr, bool autoOnlineOn);

		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode Online(IntPtr spfptr);

		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode Offline(IntPtr spfptr);

		/// <summary>
		/// Returns a 4-byte BOOL converted to bool; Spf passes it through without a result code.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern bool IsOnline(IntPtr spfptr);

		/// <summary>
		/// The password is converted to an ANSI string for the call.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode Login(IntPtr spfptr, string passwort);

		/// <summary>
		/// Fills the TInfos counters and capability block in place.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern void GetInfo(IntPtr spfptr, ref TInfos info);

		/// <summary>
		/// The struct is marshaled in and out, so after the call Cmd, DataLen and Data hold the
		/// reply.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode SendRecMsg(IntPtr spfptr, ref TspfMsg msg);

		/// <summary>
		/// The native side writes DataLen and Data of the passed struct.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode RdTable(IntPtr spfptr, ushort index, ref TspfData msg);

		/// <summary>
		/// Request and reply share the struct, as in SendRecMsg.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode WrRdTable(IntPtr spfptr, ushort index, ref TspfData msg);

		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode WrTable(IntPtr spfptr, ushort index, ref TspfData msg);

		/// <summary>
		/// Takes the login handle first, then the protocol handle.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode SLAutoInit(IntPtr slptr, IntPtr spfptr);

		/// <summary>
		/// uc and ll arrive as direct casts of SpfController and SpfLoginLevel.
		/// </summary>
		[DllImport("cspfdll.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern SpfResultCode SLSaveLogin(IntPtr slptr, IntPtr spfptr, TWR_uc uc, TWR_LoginLevel ll, [MarshalAs(UnmanagedType.LPArray, SizeConst=4)]byte[] adr);
		#endregion

		//The following are the structs that can be used
		#region Structs

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
        public struct TspfData {
			/// <summary>
			/// Length of the valid prefix of Data; the native size is 1 + 251 = 252 bytes.
			/// </summary>
			public byte DataLen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SPF_DATA, ArraySubType=UnmanagedType.U1)]
			public byte[] Data;
			/// <summary>
			/// A default struct has a null Data; New allocates the 251-byte array that the
			/// fixed-size marshaling expects.
			/// </summary>
			public static TspfData New() {
				TspfData spfData = new TspfData();
				spfData.Data = new byte[MAX_SPF_DATA];
				return spfData;
			}
		};


		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
        public struct TspfMsg {
			/// <summary>
			/// Native layout is Cmd, DataLen, then 251 inline data bytes, 253 bytes in all.
			/// </summary>
			public byte Cmd;
			public byte DataLen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SPF_DATA, ArraySubType=UnmanagedType.U1)]
			public byte[] Data;
			public static TspfMsg New() {
				TspfMsg msg = new TspfMsg();
				msg.Data = new byte[MAX_SPF_DATA];
				return msg;
			}
		};


		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
        public struct TspukiMsg {
			/// <summary>
			/// Native layout: Frametype at 0, BusAdr at 1 to 4, DataLen at 5, Data from 6, 257
			/// bytes in all.
			/// </summary>
			public byte Frametype;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] BusAdr;
			public byte DataLen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SPF_DATA, ArraySubType=UnmanagedType.U1)]
			public byte[] Data;
			/// <summary>
			/// Allocates both inline arrays at their declared sizes.
			/// </summary>
			public static TspukiMsg New() {
				TspukiMsg msg = new TspukiMsg();
				msg.BusAdr = new byte[4];
				msg.Data = new byte[MAX_SPF_DATA];
				return msg;
			}
		};
		#endregion

		//The following are the enumerators.
		#region Enumerators
		//Bus address types
		public enum TBusAdrType {
			eBA_NoAdr=0,
			eBA_1Byte=1,
			eBA_2Byte=2,
			/// <summary>
			/// Four-byte addressing is 4 here, while SpfBusAddressType.FourBytes is 3, which is why
			/// SetBusAddress maps by switch.
			/// </summary>
			eBA_4Byte=4
		};

		//The controller data format values
		public enum TContrFormat
		{
			/// <summary>
			/// Same numbers as SpfControllerDataFormat, though Spf still maps them case by case.
			/// </summary>
			eCDF_Auto=0,
			eCDF_LittleEndian=1,
			eCDF_BigEndian=2
		};

		/// <summary>
		/// Six ints fill offsets 0 to 23, the 7-byte TSpfCaps sits at 24 to 30, and ContrFormat is
		/// padded to offset 32, giving 36 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
        //The infos class 
        public struct TInfos {
			public int Empfangen;				// number of messages received so far
			public int CKSerrAnz;				// number of checksum errors found so far (incl. re-tries by platform)
			public int ErrFrame;				// number of physical communication errors
			public int Verworfen;				// number of discarded messages
			public int BusMaster;				// number of Messages with Busmaster-Bit
			public int BusSlave;				// number of Messages with Busmodule-Bit
			public TSpfCaps Caps;				// holds description of platform capabilities (MUST NOT BE CHANGED)
			public TContrFormat ContrFormat;	// controller data format
		};

		//The port types
		public enum TPortTyp {
			/// <summary>
			/// Each type must be sent with its matching settings struct: COM with TSettingsCOM,
			/// TCP/IP with TSettingsTCP.
			/// </summary>
			eCOMport=1,
			eTCPIPport=2
		};

		//The COM Port settings class
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
        public struct TSettingsCOM {
			/// <summary>
			/// Field order fixes the native layout; SetComPort assigns by name, so its parameter
			/// order does not affect it.
			/// </summary>
			public int Baud;
			public int ComPort;
			public int RecTimeout;	// [ms] Timeout to wait for answer
		}

		//The TCP/IP settings class
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
        public struct TSettingsTCP {
			/// <summary>
			/// Inline 41-byte ANSI buffer; longer host names are cut to 40 characters plus the
			/// terminator.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXHOSTLEN+1)]
			public string Host;
			/// <summary>
			/// Starts at offset 44 after three padding bytes, with RecTimeout at 48, 52 bytes in
			/// total.
			/// </summary>
			public UInt32 Port;
			public int RecTimeout;	// [ms] Timeout to wait for answer
		}

		//The caps class 
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
        public struct TSpfCaps {
			/// <summary>
			/// Seven single bytes, so the struct takes 7 bytes with no inner padding.
			/// </summary>
			public byte capflgs;
			public byte version;
			public byte buff_sz;
			public byte maxbaud;
			public byte ptabsze;
			public byte addr_sz;
			public byte reserved;
		}

		//The memory page values
		public enum TspfPage {
			/// <summary>
			/// Same values as SpfMemoryPage plus IO at 0xC0, so the four pages use every
			/// combination of the top two bits.
			/// </summary>
			ePage_NVM=0x00,
			ePage_RAM=0x40,
			ePage_ROM=0x80,
			ePage_IO=0xC0
		};

		//The value format values
		public enum TValueFormat {
			/// <summary>
			/// Implicit values run from 0 to 8 in declaration order.
			/// </summary>
			eFORMAT_u08,
			eFORMAT_s08,
			eFORMAT_u16,
			eFORMAT_s16,
			eFORMAT_u32,
			eFORMAT_s32,
			eFORMAT_float,
			eFORMAT_double,
			eFORMAT_str
		};

		//Login levels
		public enum TWR_LoginLevel{
			/// <summary>
			/// Later members count up to 4, matching SpfLoginLevel for the direct cast in
			/// SLSaveLogin.
			/// </summary>
			eLL_LEVEL_USR=1,
			eLL_LEVEL_OEM,
			eLL_LEVEL_MFC,
			eLL_LEVEL_DEV
		};



		//Controller values				
		public enum TWR_uc {
			/// <summary>
			/// Values must match SpfController because SLSaveLogin casts it directly; 3 is not
			/// assigned.
			/// </summary>
			euc_KB=0,		//Keyboard	0x00
			euc_STRG,		//Regler	0x01
			euc_ENS,		//ENS		0x02
			euc_HSS1=4,		//HSS 1		0x04
            euc_HSS2,       //HSS 2     0x05
            euc_HSS3,       //HSS 3     0x06
            euc_PSSB=7      //PSSB      0x07
		};
        #endregion
        

	}

}
