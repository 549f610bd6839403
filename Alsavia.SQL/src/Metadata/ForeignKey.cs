using System.Collections.Generic;
using System.Xml.Serialization;

namespace Alsavia.SQL.Metadata
{
    //  An outgoing reference: the columns of a table, by key, refer to the
    //  PrimaryKey of the table kept under TableKey in the same TableDictionary.
    public class ForeignKey
    {
        private readonly List<string> mColumnNames = new List<string>();

        //  Required by the XmlSerializer:
        public ForeignKey()
        {
        }

        public ForeignKey(string tableKey, params string[] columnNames)
        {
            this.TableKey = tableKey;
            this.mColumnNames.AddRange(columnNames);
        }

        //  The columns of the referencing table, in the order of the referenced PrimaryKey:
        public List<string> ColumnNames
        {
            get { return this.mColumnNames; }
        }

        [XmlAttribute]
        public string TableKey { get; set; }
    }
}
