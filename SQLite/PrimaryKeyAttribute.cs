namespace SQLite
{
    using System;

    /// <summary>
	/// Sets a value as being the table's primary key
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class PrimaryKeyAttribute : DbAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PrimaryKeyAttribute"/> class.
		/// </summary>
		public PrimaryKeyAttribute()
		{
		}
	}
}
