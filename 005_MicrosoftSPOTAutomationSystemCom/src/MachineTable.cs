/*
 * Maps a row of the Machines table for LINQ to SQL. Each row has a database-generated identity
 * key, a machine-name column, and a one-to-many Logs link to LogTable rows whose MachineID equals
 * this row's ID. The base class creates the Logs set in its constructor.
 */
using System.Data.Linq.Mapping;
using System.Data.Linq;

namespace Microsoft.SPOT.Automation.System.Common
{
    public class LogTableBase
    {
        /// <summary>
        /// Named by the Storage setting on the Logs association, so LINQ to SQL loads and tracks
        /// the collection through this field. Because the constructor creates it, Logs is never
        /// null.
        /// </summary>
        internal EntitySet<LogTable> _Logs;

        public LogTableBase()
        {
            _Logs = new EntitySet<LogTable>();
        }
    }

    /// <summary>
    /// This represents a row of the Machines Table.
    /// </summary>
    [Table(Name = "Machines")]
    public class MachineTable : LogTableBase
    {
        /// <summary>
        /// Has no property setter. LINQ to SQL writes the identity value into this field through
        /// Storage once the row is inserted, and until then it reads 0.
        /// </summary>
        internal int _ID = 0;
        string _Machine;

        public MachineTable()
        {
        }

        #region properties

        /// <summary>
        /// This is the PrimaryKey property of this MachineTable class.
        /// We are choosing an Int as a PK here.
        /// The autonumber will occur on the SQL side.
        /// </summary>
        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, 
            IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID 
        {
            get
            {
                return _ID;
            }
        } 

        [Association(Storage = "_Logs", OtherKey = "MachineID")]
        public EntitySet<LogTable> Logs
        {
            get { return this._Logs; }
            // Assign replaces the contents of the existing tracked set rather than swapping in the
            // given instance.
            set { this._Logs.Assign(value); }
        }

        /// <summary>
        /// Here is where we set and get the machine name.
        /// </summary>
        [Column(Storage = "_Machine")]
        public string MachineName
        {
            get
            {
                return _Machine;
            }
            set
            {
                _Machine = value;
            }
        }

        #endregion
    }
}
