namespace SQLite
{
    using System;

    /// <summary>
	/// Refers to the database column's name
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DbColumnAttribute : DbNameAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DbColumnAttribute"/> class.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		public DbColumnAttribute(string name)
			: base(name)
		{
		}
	}
}
