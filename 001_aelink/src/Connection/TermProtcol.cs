/*
 * Two terminal protocol options, as enum values.
 */
namespace aelink.Connection
{
  public enum TermProtcol
  {
    Aelink,
    Ce,
  }
}
