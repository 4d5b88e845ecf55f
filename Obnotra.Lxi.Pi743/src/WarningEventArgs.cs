#region Usings
using System;
#endregion Usings

namespace Obnotra.Lxi.Pi743
{
  #region WarningEventArgs
  /// <summary>
  /// Contains the data for warning events.
  /// </summary>
  /// <remarks>
  /// Refer to the IVI-C Compiler Plugin Library User Manual for more information on the properties and methods described below.
  /// </remarks>
  [Serializable]
  public sealed class WarningEventArgs : EventArgs
  {
    #region Constructors
    /// <summary>
    /// The setters of CardHandle, Code and Text are internal, so only this assembly fills in a
    /// warning; WarningAsException has a public setter so an event handler can change it.
    /// </summary>
    public WarningEventArgs()
    {
    }
    #endregion Constructors

    #region Public Properties
    /// <summary>
    /// Identifies the session (instrument), if appropriate.
    /// </summary>
    /// <remarks>
    /// If this property is null, the warning is not associated with any specific session.
    /// </remarks>
    public Int32? CardHandle
    {
      // Null means no session is tied to the warning. The type is Int32, matching the handle Init
      // returns rather than the UInt32 the native calls take.
      get;
      internal set;
    }

    /// <summary>
    /// The warning code.
    /// </summary>
    public Int32 Code
    {
      get;
      internal set;
    }

    /// <summary>
    /// A description of the warning.
    /// </summary>
    public String Text
    {
      get;
      internal set;
    }

    /// <summary>
    /// Optionally raises this warning as a <see cref="PsuException"/>.
    /// </summary>
    public Boolean WarningAsException
    {
      // This is the one property with a public setter, so it is the only value a handler can write
      // back to the sender.
      get;
      set;
    }
    #endregion Public Properties
  }
  #endregion WarningEventArgs
}
