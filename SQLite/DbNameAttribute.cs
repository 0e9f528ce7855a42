namespace SQLite
{
    /// <summary>
    /// DbAttribute for refering the database column.
    /// </summary>
    public abstract class DbNameAttribute : DbAttribute
    {
        /// <summary>
        /// Name of database column or table.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Name is assigned only here, so it is fixed once constructed.
        /// </summary>
        protected DbNameAttribute(string name)
        {
            this.Name = name;
        }
    }
}
