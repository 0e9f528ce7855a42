/*
 * Stamps SaveDate with the current time before running a save action, and puts the previous date
 * back if that action throws.
 */
using System;
using Misarel.Utils;

namespace Misarel.Entities.Base
{
  public abstract class FiscalEntity : NotificationObject
  {
    public DateTime SaveDate { get; protected set; }
    public R SetSaveDateAndRunFunc<R>(Func<R> func)
    {
      DateTime save = SaveDate;
      SaveDate = DateTime.Now;
      try
      {
        return func();
      }
      catch
      {
        SaveDate = save;
        throw;
      }
    }
  }
}
