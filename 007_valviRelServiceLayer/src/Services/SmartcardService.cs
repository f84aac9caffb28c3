using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services
{
	public class SmartcardService: Interfaces.ISmartcardService
	{
		/// <summary>
		/// Sequential layout and Auto charset must match the native reader-state struct, and the
		/// field order must stay as it is.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct ScardReaderState
		{
			[MarshalAs(UnmanagedType.LPTStr)]
			public string szReader; 
			public IntPtr pvUserData;
			public uint dwCurrentState;
			public uint dwEventState;
			public uint cbAtr;

			/// <summary>
			/// The ATR buffer is a fixed 36 bytes inline, as the native struct lays it out.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
			public byte[] rbgAtr;

			public ScardReaderState(string reader)
			{
				szReader = reader;
				pvUserData = IntPtr.Zero;
				dwCurrentState = 0;
				dwEventState = 0;
				cbAtr = 0;
				rbgAtr = null;
			}
		}
		
		public static class CardReaderAPI
		{
			private const string DLL = "WinScard.dll";
			
			internal const int SCARD_STATE_UNAWARE = 0;				//The application is unaware of the current state, and would like to know. The use of this value results in an immediate return from state transition monitoring services. This is represented by all bits set to zero.
			internal const int SCARD_STATE_IGNORE = 1;				//This reader should be ignored.
			internal const int SCARD_STATE_CHANGED = 2;				//There is a difference between the state believed by the application, and the state known by the resource manager. When this bit is set, the application may assume that a significant state change has occurred on this card reader.
			internal const int SCARD_STATE_UNKNOWN = 4;				//The given reader name is not recognized by the resource manager. If this bit is set, then SCARD_STATE_CHANGED and SCARD_STATE_IGNORE will also be set.
			internal const int SCARD_STATE_UNAVAILABLE = 8;			//The actual state of this card reader is not available. If this bit is set, then all of the following bits are clear.
			internal const int SCARD_STATE_EMPTY = 16;				//There is no card in the reader.
			internal const int SCARD_STATE_PRESENT = 32;			//There is a card in the reader.
			internal const int SCARD_STATE_ATRMATCH = 64;			//There is a card in the reader with an ATR matching one of the target cards. If this bit is set, SCARD_STATE_PRESENT will also be set. This bit has no meaning to SCardGetStatusChange.
			internal const int SCARD_STATE_EXCLUSIVE = 128;			//The card in the reader is allocated for exclusive use by another application. If this bit is set, SCARD_STATE_PRESENT will also be set.
			internal const int SCARD_STATE_INUSE = 256;				//The card in the reader is in use by one or more other applications, but may be connected to in shared mode. If this bit is set, SCARD_STATE_PRESENT will also be set.
			internal const int SCARD_STATE_MUTE = 512;				//There is an unresponsive card in the reader.
			internal const int SCARD_STATE_UNPOWERED = 1024;		//The card in the reader has not been powered up.

			
			/// <summary>
			/// These are native return codes, kept here as reference values.
			/// </summary>
			internal const int SCARD_TIMEOUT = 10;
			internal const int SCARD_NO_READER_AVAILABLE = 46;			
			
			internal const int SCARD_SHARE_SHARED = 2;
			/// <summary>
			/// The scope values are passed straight to SCardEstablishContext.
			/// </summary>
			public const int SCARD_SCOPE_USER = 0x0001;		// The context is a user context, and any database operations are performed within the domain of the user.
			public const int SCARD_SCOPE_SYSTEM = 0x0002;	// The context is that of the current terminal, and any database operations are performed within the domain of that terminal. (The calling application must have appropriate access permissions for any database actions.)

			[DllImport(DLL, EntryPoint = "SCardEstablishContext")]
			internal static extern int EstablishContext(uint dwScope, int nNotUsed1, int nNotUsed2, ref IntPtr phContext);

			[DllImport(DLL, EntryPoint = "SCardReleaseContext")]
			internal static extern int ReleaseContext(IntPtr phContext);

			[DllImport(DLL, EntryPoint = "SCardGetStatusChange", CharSet = CharSet.Auto)]
			internal static extern uint GetStatusChange(IntPtr hContext, uint iTimeOut, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=3)] ScardReaderState[] rgReaderState, uint cReaders);

			[DllImport(DLL, EntryPoint = "SCardListReaders")]
			internal static extern int ListReaders(IntPtr hContext, string cGroups, byte[] cReaderLists, ref int nReaderCount);
		}

        public void LogSmartCardInfo()
        {
	        PerformSafe.Action
	        (() =>
	        {
		        IntPtr context = IntPtr.Zero;
		        try
		        {
			        // Any non-zero return is a failure, and the context is left unset.
			        if (CardReaderAPI.EstablishContext(CardReaderAPI.SCARD_SCOPE_SYSTEM, 0, 0, ref context) != 0)
			        {
				        _LogData("Could not establish card reader context (no card reader present?)");
				        return;
			        }
			        
			        ScardReaderState[] cardReaders = _GetCardReaders(context);
			        if (cardReaders is null)
			        {
				        _LogData("Could not get card readers");
				        return;
			        }

			        _GetCardReaderInfo(context, cardReaders);
		        } 
		        finally
		        {
			        // Release runs on every path, including an early return and a context of 0
			        // when establishing failed.
			        CardReaderAPI.ReleaseContext(context);
		        }
	        }, "Error getting SmartCard context", LogEventLevel.Verbose);
        }

        private static ScardReaderState[] _GetCardReaders(IntPtr context)
        {
	        int pcchReaders = 0;
	        // The first call passes a null buffer to get the needed length. A length of 0 means no
	        // readers.
	        if (CardReaderAPI.ListReaders(context, "SCard$DefaultReaders", null, ref pcchReaders) != 0 || pcchReaders == 0)
	        {
				return null;
	        }

	        byte[] nameStrings = new byte[pcchReaders];
	        // The second call fills the buffer. The result is a list of names, each ending in a
	        // null, with an extra null at the end.
	        if (CardReaderAPI.ListReaders(context, "SCard$DefaultReaders", nameStrings, ref pcchReaders) != 0)
	        {
		        return null;
	        }

	        const char NullCharacter = (char)0;
	        // Trailing nulls are trimmed before splitting, so the split gives no empty name at the
	        // end. For example, "A\0B\0\0" becomes ["A","B"].
	        return new ASCIIEncoding().GetString(nameStrings).TrimEnd(NullCharacter).Split(NullCharacter).ToArray(x => new ScardReaderState(x));
        }

        private static void _GetCardReaderInfo(IntPtr context, ScardReaderState[] cardReaders)
        {
	        int readersCount = cardReaders.Length;
	        
	        // True only when every bit in check is set in evSte.
	        bool CheckState(int evSte, int check) => (evSte & check) == check; 
	        
	        // The call waits up to 5000 ms. If it throws, the result is null, and null is not
	        // equal to 0, so it is logged as an unexpected status.
	        int? statusChangeNullable = PerformSafe.PerformWithDefault<int?>(() => (int)CardReaderAPI.GetStatusChange(context, 5000, cardReaders, (uint)cardReaders.Length), null, "Could not get SmartCard status change", LogEventLevel.Verbose);
	        if (statusChangeNullable != 0)
	        {
		        _LogData("SmartCard Reader unexpected status change: {statusChange} {numberOfReaders}", statusChangeNullable, readersCount);
		        return;
	        }

	        List<string> readersPresent = new List<string>();
	        List<string> readersInUse = new List<string>();
	        foreach (ScardReaderState reader in cardReaders)
	        {
		        int evState = (int)reader.dwEventState;
		        // Current states are all 0, so any reader with a known state reports CHANGED.
		        // Readers without it are skipped.
		        if (CheckState(evState, CardReaderAPI.SCARD_STATE_CHANGED))
		        {
			        string name = reader.szReader;
			        if (CheckState(evState, CardReaderAPI.SCARD_STATE_PRESENT))
			        {
				        readersPresent.Add(name);
			        }
			        if (CheckState(evState, CardReaderAPI.SCARD_STATE_INUSE))
			        {
				        readersInUse.Add(name);
			        }
		        }
	        }

	        _LogData("SmartCard readers found: {numberCardReaders} Present: {countPresent} {namesPresent} In use: {countInUse} {namesInUse}", 
		        readersCount, readersPresent.Count, readersPresent, readersInUse.Count, readersInUse);
        }

        private static void _LogData(string template, params object[] propertyValues)
        {
	        // All output goes to Verbose, so it shows only at verbose log level.
	        Log.Verbose(template, propertyValues);
        }

    }
}
