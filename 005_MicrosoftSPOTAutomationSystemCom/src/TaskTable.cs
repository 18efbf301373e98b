/*
 * Maps task records to the Tasks table through LINQ to SQL. Each record has a database-generated
 * identity key, a task name column and a one-to-many link to log rows whose TaskID matches the
 * key.
 */
#region Using directives
using System.Data.Linq.Mapping;
using System.Data.Linq;
#endregion

namespace Microsoft.SPOT.Automation.System.Common
{
    [Table(Name = "Tasks")]
    public class TaskTable : LogTableBase
    {
        #region Private Fields
        private string _Task;
        internal int _ID = default(int);
        #endregion

        #region Constructors
        public TaskTable()
            : base()
        {

        }
        #endregion

        #region Public Properties
        /// <summary>
        /// ID is an identity column filled in by the database on insert. It has no setter, and LINQ
        /// to SQL writes the value straight into the _ID field.
        /// </summary>
        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID
        {
            get { return this._ID; }
        }

        /// <summary>
        /// Links each task to the LogTable rows whose TaskID equals this ID. The _Logs storage is
        /// inherited, since this class does not declare it.
        /// </summary>
        [Association(Storage = "_Logs", OtherKey = "TaskID")]
        public EntitySet<LogTable> Logs
        {
            get { return this._Logs; }
            // Assign replaces the set's contents with the given entities instead of swapping the
            // collection instance.
            set { this._Logs.Assign(value); }
        }

        /// <summary>
        /// With no Name given, the column takes the property's name, TaskName, and LINQ to SQL
        /// reads and writes the _Task field directly.
        /// </summary>
        [Column(Storage = "_Task")]
        public string TaskName
        {
            get { return this._Task; }
            set { _Task = value; }
        }
        #endregion
    }
}
