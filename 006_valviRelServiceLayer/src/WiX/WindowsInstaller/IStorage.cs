/*
 * Lets managed code reach storages and streams inside a compound file through COM, with the
 * marshalling of every argument spelled out.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Native Structured Storage interface. Replaces <see cref="System.Runtime.InteropServices.ComTypes.IStorage"/>.
    /// See https://msdn.microsoft.com/en-us/library/aa380015.aspx.
    /// </summary>
    [Guid("0000000B-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IStorage
    {
        /// <summary>
        /// Methods must stay in this exact order. With InterfaceIsIUnknown, COM calls go by vtable
        /// slot after the three IUnknown methods, so reordering or inserting a member would invoke
        /// the wrong native function.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IStream CreateStream(
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsName,
            [In, MarshalAs(UnmanagedType.U4)] uint grfMode,
            [In, MarshalAs(UnmanagedType.U4)] uint reserved1,
            [In, MarshalAs(UnmanagedType.U4)] uint reserved2);

        /// <summary>
        /// reserved1 is a pointer-sized nint here, unlike the uint reserved values in CreateStream,
        /// so the signature matches the native parameter width.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IStream OpenStream(
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsName,
            [In] nint reserved1,
            [In, MarshalAs(UnmanagedType.U4)] uint grfMode,
            [In, MarshalAs(UnmanagedType.U4)] uint reserved2);

        /// <summary>
        /// Mirrors CreateStream but returns a nested IStorage.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IStorage CreateStorage(
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsName,
            [In, MarshalAs(UnmanagedType.U4)] uint grfMode,
            [In, MarshalAs(UnmanagedType.U4)] uint reserved1,
            [In, MarshalAs(UnmanagedType.U4)] uint reserved2);

        /// <summary>
        /// stgPriority and snbExclude are passed as raw nint pointers rather than as marshalled
        /// objects.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IStorage OpenStorage(
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsName,
            [In] nint stgPriority,
            [In, MarshalAs(UnmanagedType.U4)] uint grfMode,
            [In] nint snbExclude,
            [In, MarshalAs(UnmanagedType.U4)] uint reserved);

        /// <summary>
        /// Exclusions arrive as a count and raw pointers, which leaves their memory layout to the
        /// caller.
        /// </summary>
        void CopyTo(
            [In, MarshalAs(UnmanagedType.U4)] uint ciidExclude,
            [In] nint rgiidExclude,
            [In] nint snbExclude,
            [In, MarshalAs(UnmanagedType.Interface)] IStorage stgDest);

        void MoveElementTo(
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsName,
            [In, MarshalAs(UnmanagedType.Interface)] IStorage stgDest,
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsNewName,
            [In, MarshalAs(UnmanagedType.U4)] uint grfFlags);

        void Commit(
            [In, MarshalAs(UnmanagedType.U4)] uint grfCommitFlags);

        void Revert();

        /// <summary>
        /// Returns the enumerator as a raw pointer instead of a typed interface, so wrapping it in
        /// a managed object is left to the caller.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SysInt)]
        nint EnumElements(
            [In, MarshalAs(UnmanagedType.U4)] uint reserved1,
            [In, MarshalAs(UnmanagedType.SysInt)] nint reserved2,
            [In, MarshalAs(UnmanagedType.U4)] uint reserved3);

        void DestroyElement(
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsName);

        void RenameElement(
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsOldName,
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsNewName);

        /// <summary>
        /// The three FILETIME values for creation, access and modification times are passed by
        /// reference.
        /// </summary>
        void SetElementTimes(
            [In, MarshalAs(UnmanagedType.LPWStr)] string wcsName,
            [In] ref System.Runtime.InteropServices.ComTypes.FILETIME ctime,
            [In] ref System.Runtime.InteropServices.ComTypes.FILETIME atime,
            [In] ref System.Runtime.InteropServices.ComTypes.FILETIME mtime);

        /// <summary>
        /// The class id is passed by reference as a Guid.
        /// </summary>
        void SetClass(
            [In] ref System.Guid clsid);

        void SetStateBits(
            [In, MarshalAs(UnmanagedType.U4)] uint grfStateBits,
            [In, MarshalAs(UnmanagedType.U4)] uint grfMask);

        /// <summary>
        /// Fills the caller's STATSTG through ref rather than returning a value.
        /// </summary>
        void Stat(
            ref System.Runtime.InteropServices.ComTypes.STATSTG statstg,
            [In, MarshalAs(UnmanagedType.U4)] uint grfStatFlag);
    }
}
