namespace SQLite
{
    using System;

    /// <summary>
	/// Specifies that the target property is a string, 
    /// and tells the maximum length for that value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DbMaxLengthAttribute : DbAttribute
	{
		/// <summary>
		/// Gets or sets the maximum length of a string value.
		/// </summary>
		/// <value>
		/// The string maximum length.
		/// </value>
		public int Value { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DbMaxLengthAttribute"/> class.
		/// </summary>
		/// <param name="length">The maximum length.</param>
		public DbMaxLengthAttribute(int length)
		{
			// The length is stored as given, with no check; zero or a negative number passes
			// through unchanged to whatever reads this attribute.
			Value = length;
		}
	}
}
