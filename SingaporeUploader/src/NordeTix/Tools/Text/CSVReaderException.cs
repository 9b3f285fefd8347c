namespace NordeTix.Tools.Text
{
  using System;

  /// <summary>
  /// Exception that is thrown in case a problem occurs during parsing.
  /// </summary>
  public class CSVReaderException : ApplicationException
  {
    /// <summary>
    /// Carries only a message, with no inner exception.
    /// </summary>
    public CSVReaderException(string message) : base(message) {}
  }

}
