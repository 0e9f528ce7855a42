namespace SQLite
{
    using System;

    /// <summary>
	/// Specifies that the target property should not be considered as a database column
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	public class DbIgnoreAttribute : DbAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DbIgnoreAttribute"/> class.
		/// </summary>
		public DbIgnoreAttribute()
		{
		}
	}
}
