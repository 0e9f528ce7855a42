/*
 * Data-layer exceptions that fall back to a fixed message when none is given;
 * UniqueConstraintException derives from DataException, so catching DataException also catches it.
 */
using System;

namespace Misarel.Entities
{
  public class DataException : MisarelException
  {
    public DataException(string msg = null, Exception inner = null)
      : base(msg ?? "Ошибка при выполнении команды", inner)
    {
    }
  }
  public class UniqueConstraintException : DataException
  {
    public UniqueConstraintException(string msg = null, Exception inner = null)
      : base(msg ?? "Нарушение условия уникальности", inner)
    {
    }
  }
}
