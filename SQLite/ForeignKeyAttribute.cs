namespace SQLite
{
    using System;

    /// <summary>
	/// Specifies the target property as being a foreign key
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class ForeignKeyAttribute : DbNameAttribute
	{
		/// <summary>
		/// What action to take when a foreign entry is deleted
		/// </summary>
		public enum Action
		{
			/// <summary>
			/// Sets null on the foreign key values
			/// </summary>
			Set_Null = 0x0,

			/// <summary>
			/// Sets the default value on the foreign key
			/// </summary>
			Set_Default = 0x1,

			/// <summary>
			/// Specifies that the operation is propagated to the referring entries
			/// </summary>
			Cascade = 0x2,

			/// <summary>
			/// Immediately stop the operation
			/// </summary>
			Restrict = 0x3,

			/// <summary>
			/// No action is taken on the referring entries
			/// </summary>
			No_Action = 0x4
		}

		/// <summary>
		/// Gets the table indicated as the foreign key's source table.
		/// </summary>
		/// <value>
		/// The table which the attribute refers to as its source..
		/// </value>
		public Type ForeignTable { get; private set; }

		/// <summary>
		/// Gets the type of the delete action to take when the foreign value referred by this column is deleted.
		/// </summary>
		/// <value>
		/// The action flag.
		/// </value>
		public Action DeleteAction { get; private set; }
		
		/// <summary>
		/// Gets the type of the update action to take when the foreign value referred by this column is updated.
		/// </summary>
		/// <value>
		/// The action flag.
		/// </value>
		public Action UpdateAction { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ForeignKeyAttribute"/> class.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <param name="table">The table to which this column refers to.</param>
		/// <param name="onDelete">The type of action to take if the target's foreign row value is deleted.</param>
		/// <param name="onUpdate">The type of action to take if the target's foreign row value is updated.</param>
		public ForeignKeyAttribute(string name, Type table, Action onDelete = Action.Cascade, Action onUpdate = Action.Set_Default)
			: base(name)
		{
			// AllowMultiple is true, so a property can carry several foreign keys, each with its
			// own column name, foreign table and rules. The table is a CLR type rather than a
			// table name, so any name for it has to come from that type.
			ForeignTable = table;
			// When no rules are given, a delete cascades to the referring rows, while an update
			// sets the default value instead. The defaults differ, so a change to either one
			// alters behavior for every attribute that leaves the rules out.
			DeleteAction = onDelete;
			UpdateAction = onUpdate;
		}
	}
}
