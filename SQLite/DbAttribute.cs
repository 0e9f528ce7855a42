namespace SQLite
{
    using System;

    /// <summary>
	/// Represents the base class for all the SQLite ORM attributes.
	/// </summary>
	public abstract class DbAttribute : Attribute
	{
		/// <summary>
		/// Marks the target property or table as database metadata
		/// </summary>
		protected DbAttribute()
		{
		}
	}
}
