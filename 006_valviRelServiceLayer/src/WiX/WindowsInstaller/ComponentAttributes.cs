using System;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Defines the component attributes associated with an installer component.
    /// </summary>
    [Flags]
    public enum ComponentAttributes
    {
        /// <summary>
        /// No component attributes are set.
        /// </summary>
        None = 0,

        /// <summary>
        /// The component can only be run from source.
        /// </summary>
        SourceOnly = 0x01,

        /// <summary>
        /// The component can be run either locally or from source.
        /// </summary>
        Optional = 0x02,

        /// <summary>
        /// The key path of the component is a registry key.
        /// </summary>
        RegistryKeyPath = 0x04,

        /// <summary>
        /// The shared DLL reference count of the key path file is incremented.
        /// </summary>
        SharedDllRefCount = 0x08,

        /// <summary>
        /// The component is not removed when the product is uninstalled.
        /// </summary>
        Permanent = 0x10,

        /// <summary>
        /// The key path of the component is an ODBC data source.
        /// </summary>
        OdbcDataSource = 0x20,

        /// <summary>
        /// The condition of the component is re-evaluated on reinstallation.
        /// </summary>
        Transitive = 0x40,

        /// <summary>
        /// The component should never be overwritten on a reinstallation of the product.
        /// </summary>
        NeverOverwrite = 0x80,

        /// <summary>
        /// The component is a 64-bit component.
        /// </summary>
        SixtyFourBit = 0x100,

        /// <summary>
        /// Registry reflection is disabled for the component on 64-bit Windows.
        /// </summary>
        DisableRegistryReflection = 0x200,

        /// <summary>
        /// The component is uninstalled when it is superseded by a patch.
        /// </summary>
        UninstallOnSupersedence = 0x400,

        /// <summary>
        /// The component is shared among products.
        /// </summary>
        Shared = 0x800,
    }
}
