using System;
using System.Resources;

namespace Melmevan.SHDLC.Resource
{
  /// <summary>
  /// Embedded resources of the SHDLC part: the driver DLLs ShdlcDriver_x64 and ShdlcDriver_x86 (GZip data, blank placeholders here).
  /// </summary>
  internal static class Resource
  {
    private static ResourceManager _ResourceManager;

    /// <summary>
    /// The resource manager of the embedded Resource.resx.
    /// </summary>
    internal static ResourceManager ResourceManager
    {
      get
      {
        // The manager is created on first access and reused. The base name must match the
        // namespace and name of the embedded Resource.resx, or lookups through it fail.
        if (_ResourceManager == null)
        {
          _ResourceManager = new ResourceManager("Melmevan.SHDLC.Resource.Resource", typeof(Resource).Assembly);
        }
        return _ResourceManager;
      }
    }
  }
}
