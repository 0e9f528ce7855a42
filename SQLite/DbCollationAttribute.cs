namespace SQLite
{
    using System;

    /// <summary>
	/// Specifies that the target property's format is indicated by the <see cref="DbCollationAttribute.Value"/> parameter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class DbCollationAttribute : DbAttribute
	{
		/// <summary>
		/// Various data encapsulation type
		/// </summary>
		public enum Collation
		{
			/// <summary>
			/// Data is encapsulated as a binary block
			/// </summary>
			Binary = 0,

			/// <summary>
			/// Defines case-insensitive collation
			/// </summary>
			NoCase = 1,

			/// <summary>
			/// Defines a right trimming operation
			/// </summary>
			RTrim = 2
		}

		/// <summary>
		/// Gets the target property's format value.
		/// </summary>
		/// <value>
		/// A target's collation type.
		/// </value>
		public Collation Value { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DbCollationAttribute"/> class.
		/// </summary>
		/// <param name="collation">The collation type.</param>
		public DbCollationAttribute(Collation collation)
		{
			// Only one collation can be set per property, since AllowMultiple is false. The enum
			// values 0 to 2 are fixed, so anything that stores the number depends on this order.
			Value = collation;
		}
	}
}
