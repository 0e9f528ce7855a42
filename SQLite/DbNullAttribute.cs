namespace SQLite
{
    using System;

    /// <summary>
	/// Specifies whether the target value can be null
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DbNullAttribute : DbAttribute
	{
		/// <summary>
		/// Gets whether the value can be null.
		/// </summary>
		/// <value>
		/// True if null; otherwise false.
		/// </value>
		public bool Null { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DbNullAttribute"/> class.
		/// </summary>
		/// <param name="null">if set to <c>true</c> the target value can be null.</param>
		public DbNullAttribute(bool @null = true)
		{
			// With no argument, the attribute marks the value as able to be null. To state that a
			// value is required, the attribute has to be written explicitly with false.
			Null = @null;
		}
	}
}
