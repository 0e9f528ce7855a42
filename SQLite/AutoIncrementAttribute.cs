namespace SQLite
{
    using System;

    /// <summary>
	/// Specifies that the property represents an non filled entry in the ORM database table,
    /// where the value should automatically increment itself
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class AutoIncrementAttribute : DbAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AutoIncrementAttribute"/> class.
		/// </summary>
		public AutoIncrementAttribute()
		{
		}
	}
}
