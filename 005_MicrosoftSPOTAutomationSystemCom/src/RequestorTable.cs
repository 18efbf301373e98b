/*
 * Maps the Requestors table for LINQ to SQL: each row holds a requestor string and a
 * database-generated ID, and it links to its BuildRequestorTable rows through their RequestorID
 * column.
 */
using System.Net.Mail;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Management;

namespace Microsoft.SPOT.Automation.System.Common
{
    [Table(Name = "Requestors")]
    public class RequestorTable
    {
        public RequestorTable()
            : base()
        {
            // Creating the set in the constructor means the association always has a collection to
            // fill or to Assign into.
            _BuildRequestor = new EntitySet<BuildRequestorTable>();
        }

        /// <summary>
        /// Stays 0 until LINQ to SQL writes the identity value after the insert; the property has
        /// only a getter, so callers cannot set it.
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

        string _Requestor;

        EntitySet<BuildRequestorTable> _BuildRequestor;

        [Association(Storage = "_BuildRequestor", OtherKey = "RequestorID")]
        public EntitySet<BuildRequestorTable> BuildRequestor
        {
            get
            {
                return this._BuildRequestor;
            }
            set
            {
                // Assign replaces the contents of the existing tracked set instead of swapping the
                // reference.
                this._BuildRequestor.Assign(value);
            }
        }

        /// <summary>
        /// With no Name given, the column takes the property's name, Requestor.
        /// </summary>
        [Column(Storage = "_Requestor")]
        public string Requestor
        {
            get
            {
                return this._Requestor;
            }
            set
            {
                this._Requestor = value;
            }
        }

    }
}
