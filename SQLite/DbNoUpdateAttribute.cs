namespace SQLite
{
    using System;

    /// <summary>
	/// Specifies that the target property will not be updated by the ORM context,
    /// Mainly useful for internal section of a dataset
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	public class DbNoUpdateAttribute : DbAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DbNoUpdateAttribute"/> class.
		/// </summary>
		public DbNoUpdateAttribute()
		{
		}
	}
}
