namespace SQLite
{
    using System;

    /// <summary>
	/// Specifies the database table's data
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class DbTableAttribute : DbNameAttribute
	{
		/// <summary>
		/// Gets or sets whether the dataset is unique to the current database instance.
		/// </summary>
		/// <value>
		/// <c>true</c> if the dataset is unique to the current database instance; otherwise, <c>false</c>.
		/// </value>
		public bool Temporary { get; private set; }

		/// <summary>
		/// The name of the SQL view from which the entries are retrieved
		/// </summary>
		/// <value>
		/// The database's view contexts name.
		/// </value>
		public string ViewName { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DbTableAttribute"/> class.
		/// </summary>
		/// <param name="viewName">The name of the database view from which the entries are retrieved.</param>
		/// <param name="name">The name of the SQLite table.</param>
		/// <param name="temp">if set to <c>true</c>, the dataset is unique to the current database instance.</param>
		public DbTableAttribute(string viewName, string name, bool temp = false)
			: base(name)
		{
			// The view name and table name are kept apart, so entries can be read from the view
			// while the table keeps its own name. Neither value is checked here, so null or empty
			// strings are stored as given.
			ViewName = viewName;
			Temporary = temp;
		}
	}
}
