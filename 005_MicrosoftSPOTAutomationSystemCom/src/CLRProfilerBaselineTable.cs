/*
 * LINQ to SQL mapping for rows of the ClrProfilerBaseline table, each linking a profiler run to a
 * test method through two foreign-key columns and their associations.
 */
using System.Data.SqlClient;
using System.Data;
using DALREVO.Automation.Management;
using Microsoft.Win32;
using System.Management;
using System.Runtime.CompilerServices;
using System.Data.Linq;
using System.Data.Linq.Mapping;



namespace Microsoft.SPOT.Automation.System.Common
{
    // This class represents the data in the table "CLRProfilerBaseline", the LINQ O/R mapping tool was used to generate this file

    [global::System.Data.Linq.Mapping.TableAttribute(Name="ClrProfilerBaseline")]
    public class CLRProfilerBaselineTable
    {
        /// <summary>
        /// Backing field for the identity key; the database generates it, and LINQ to SQL writes
        /// the generated value back here after an insert.
        /// </summary>
        private int m_id;
        
        private int m_clrProfilerRunId;

        /// <summary>
        /// EntityRef is a struct, so these fields need no initialization; reading Entity may load
        /// the related row through the DataContext that produced this object.
        /// </summary>
        private EntityRef<CLRProfilerDataTable> _ClrProfilerData;

        private int m_methodId;

        private EntityRef<TestMethodTable> _TestMethod;
        
        /// <summary>
        /// Returns the Id of the baseline.
        /// </summary>
        [Column(Storage="m_id", IsPrimaryKey=true, Name="ID", IsDbGenerated=true, DbType="Int NOT NULL IDENTITY")]
        public int Id
        {
            get
            {
                return this.m_id;
            }
            set
            {
                this.m_id = value;
            }
        }

        /// <summary>
        /// No Storage is named, so LINQ to SQL reads and writes this column through the property
        /// accessors.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="ClrProfilerRunID")]
        public int ClrProfilerRunId
        {
            get
            {
                return this.m_clrProfilerRunId;
            }
            set
            {
                this.m_clrProfilerRunId = value;
            }
        }

        /// <summary>
        /// Only ThisKey is given, so LINQ to SQL matches ClrProfilerRunId against the primary key
        /// of CLRProfilerDataTable.
        /// </summary>
        [Association(Storage="_ClrProfilerData", ThisKey="ClrProfilerRunId")]
        public CLRProfilerDataTable ClrProfilerData
        {
            get
            {
                return this._ClrProfilerData.Entity;
            }
            set
            {
                this._ClrProfilerData.Entity = value;
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="MethodID")]
        public int MethodId
        {
            get
            {
                return this.m_methodId;
            }
            set
            {
                this.m_methodId = value;
            }
        }
        
        /// <summary>
        /// Like ClrProfilerData, this matches MethodId against TestMethodTable's primary key.
        /// </summary>
        [Association(Storage="_TestMethod", ThisKey="MethodId")]
        public TestMethodTable TestMethods
        {
            get
            {
                return this._TestMethod.Entity;
            }
            set
            {
                this._TestMethod.Entity = value;
            }
        }
    }
}
