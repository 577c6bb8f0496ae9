using System;
using System.Resources;

namespace Melmevan.SHDLC.SFC5xxx {
    /// <summary>
    /// Embedded resources of the SFC5xxx part: the driver DLLs SFC5xxxDriver_x64 and SFC5xxxDriver_x86 (blank placeholders here).
    /// </summary>
    internal static class Resource {
        /// <summary>
        /// The manager is built once, when the class is first used. The base name has to match the
        /// embedded resource, else GetObject throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager _ResourceManager = new ResourceManager("Melmevan.SHDLC.SFC5xxx.Resource", typeof(Resource).Assembly);

        /// <summary>
        /// The 64 bit SFC5xxxDriver.dll.
        /// </summary>
        internal static byte[] SFC5xxxDriver_x64 {
            // GetObject returns null for a name missing from the set, and the cast then yields
            // null. An object of another type makes the cast throw InvalidCastException.
            get { return (byte[])_ResourceManager.GetObject("SFC5xxxDriver_x64"); }
        }

        /// <summary>
        /// The 32 bit SFC5xxxDriver.dll.
        /// </summary>
        internal static byte[] SFC5xxxDriver_x86 {
            get { return (byte[])_ResourceManager.GetObject("SFC5xxxDriver_x86"); }
        }
    }
}
