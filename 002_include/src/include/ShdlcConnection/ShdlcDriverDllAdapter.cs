using System;
using System.Runtime.InteropServices;
using System.Runtime;

namespace Melmevan.SHDLC
{
  /// <summary>
  /// Attribute with a description to an enum entry with a "short form" string, which can be read out via reflection.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class ShortFormAttribute : Attribute
  {
    private readonly string _ShortFormString;

    /// <summary>
    /// The "short form" string (e.g. to be displayed in GUIs) for an enum entry containing this attribut. May return no string (empty), if not set for the enum entry in question.
    /// </summary>
    public string ShortFormString
    {
      get { return _ShortFormString; }
    }

    /// <summary>
    /// Constructor for the short form attribut, for convenient reading with reflection.
    /// </summary>
    /// <param name="aShortForm">the short form to be set</param>
    public ShortFormAttribute(string aShortForm)
    {
      _ShortFormString = aShortForm;
    }
  }

  /// <summary>
  /// Helper class for loading dlls from kernel32.
  /// </summary>
  public class KernelHelper
  {
    [DllImport("Kernel32.dll")]
    public static extern IntPtr LoadLibrary(string path);

    [DllImport("Kernel32.dll")]
    public static extern uint GetLastError();
  }
}
