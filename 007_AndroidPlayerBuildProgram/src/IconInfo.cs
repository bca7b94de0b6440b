/*
 * Holds an icon's file path and whether it is a base resource.
 */
using NiceIO;

namespace AndroidPlayerBuildProgram {
  public class IconInfo {
    public NPath Path { get; set; }
    public bool IsBaseResource { get; set; }
  }
}
