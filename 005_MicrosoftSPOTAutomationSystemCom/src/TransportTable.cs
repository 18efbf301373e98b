/*
 * Maps the Transports table for LINQ to SQL: a generated ID, a transport name, and the LogTable
 * rows that refer to it through TransportID, held in the _Logs set inherited from LogTableBase.
 */
using System.Net.Mail;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Microsoft.SPOT.Automation.System.Common
{
    [Table(Name = "Transports")]
    public class TransportTable : LogTableBase
    {
        /// <summary>
        /// Stays 0 until LINQ to SQL writes the identity value after the insert; the property has
        /// only a getter.
        /// </summary>
        internal int _ID = 0;
        [Column(Storage = "_ID", Name = "ID", IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
        public int ID
        {
            get
            {
                return this._ID;
            }
        }
        [Association(Storage = "_Logs", OtherKey = "TransportID")]
        public EntitySet<LogTable> Logs
        {
            get
            {
                return this._Logs;
            }
            set
            {
                // Assign replaces the contents of the inherited tracked set instead of the
                // reference.
                this._Logs.Assign(value);
            }
        }
        private string _Transport;
        /// <summary>
        /// With no Name given, the column takes the property's name, Transport.
        /// </summary>
        [Column(Storage = "_Transport")]
        public string Transport
        {
            get
            {
                return this._Transport;
            }
            set
            {
                this._Transport = value;
            }
        }
    }
}
