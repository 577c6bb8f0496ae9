using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Melmevan.FileIO
{
  /// <summary>
  /// Writes embedded resources (e.g. driver DLLs) out to files.
  /// </summary>
  public static class ResourceUpdater
  {
    /// <summary>
    /// How a resource is written, and when an existing file is replaced.
    /// </summary>
    public enum StandardGovernors
    {
      /// <summary>
      /// The resource is written as it is, only where no file of that name exists.
      /// </summary>
      Name,

      /// <summary>
      /// The resource holds GZip data: it is written unpacked, where the file differs from it.
      /// </summary>
      COMPRESSED,
    }

    /// <summary>
    /// Write a resource to a file. A relative target path is taken beside the calling assembly.
    /// </summary>
    /// <param name="aResource">The resource's bytes.</param>
    /// <param name="aTargetPath">The file to write; '\' and '/' both separate folders.</param>
    /// <param name="aGovernor">How the resource is written and when an existing file is replaced.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UpdateResource(byte[] aResource, string aTargetPath, StandardGovernors aGovernor)
    {
      // Both separators become the platform one, so "x64\SFC5xxxDriver.dll" and
      // "x64/SFC5xxxDriver.dll" name the same file.
      string target = aTargetPath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
      if (!Path.IsPathRooted(target))
      {
        // NoInlining on this method keeps GetCallingAssembly pointing at its direct caller. If the
        // method were inlined, the caller's caller would be reported.
        target = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), target);
      }
      // Creates missing folders such as the x64 or x86 subfolder. An existing folder is left as it
      // is.
      Directory.CreateDirectory(Path.GetDirectoryName(target));

      byte[] content;
      switch (aGovernor)
      {
        case StandardGovernors.Name:
          // An existing file is kept even when its bytes differ from the resource.
          if (File.Exists(target))
          {
            return;
          }
          content = aResource;
          break;
        case StandardGovernors.COMPRESSED:
          // The whole resource is unpacked into memory first. Data that is not valid GZip throws
          // here, and no file is written.
          using (MemoryStream unpacked = new MemoryStream())
          {
            using (GZipStream gzip = new GZipStream(new MemoryStream(aResource), CompressionMode.Decompress))
            {
              gzip.CopyTo(unpacked);
            }
            content = unpacked.ToArray();
          }
          // An identical file is left untouched. A missing or differing file is overwritten below.
          if (File.Exists(target) && ((ReadOnlySpan<byte>)File.ReadAllBytes(target)).SequenceEqual(content))
          {
            return;
          }
          break;
        default:
          throw new ArgumentException("ResourceUpdater.UpdateResource: unknown governor " + aGovernor + ".");
      }
      File.WriteAllBytes(target, content);
    }
  }
}
