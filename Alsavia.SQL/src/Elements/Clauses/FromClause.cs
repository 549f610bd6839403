using System.Collections;
using Alsavia.SQL.Elements.Terms;
using Alsavia.SQL.Metadata;

namespace Alsavia.SQL.Elements.Clauses
{
    /// <summary>
    /// Represents a FROM clause. Its list holds relations: root sources, and the joins that the
    /// table paths of the query add to them over the foreign keys.
    /// </summary>
    public class FromClause : ListClause
    {
        public FromClause(Query query)
            : base(query)
        {
        }

        /// <summary>
        /// Gets or sets the relation with the specified index; setting it records no command.
        /// </summary>
        public Relation this[int index]
        {
            get { return (Relation)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Gets the Keyword string "FROM".
        /// </summary>
        protected override string Keyword
        {
            get { return "FROM"; }
        }

        /// <summary>
        /// Adds a new root source for the table path, even when the clause has one already.
        /// </summary>
        public Source AddNewSource(string tablePath)
        {
            return AddNewSource(null, tablePath);
        }

        /// <summary>
        /// Adds a new root source over the table or, when it is null, over the table the path
        /// names: a table of the builder, else a common table of the query.
        /// </summary>
        public Source AddNewSource(Table table, string tablePath)
        {
            if (table == null && !QueryBuilder.Tables.TryGetValue(tablePath, out table))
                table = Query.FindCommonTable(tablePath);
            Source source = QueryBuilder.Sources.Add(table, tablePath);
            List.Add(source);
            return source;
        }

        /// <summary>
        /// Returns the source of a table path: a root table key, then for each further segment a
        /// foreign key column of the table before it, a table it refers to, or a table that
        /// refers to it. A source already in the clause is reused; a missing one is joined to the
        /// source before it, unless canJoin is false, which gives null.
        /// </summary>
        public Source GetSource(string tablePath, bool canJoin)
        {
            foreach (Relation relation in List)
            {
                Source found = relation.FindSource(tablePath);
                if (found != null)
                    return found;
            }
            string parentPath = tablePath;
            string head = QueryBuilder.HeadTail(ref parentPath);
            if (parentPath == string.Empty)
                return Query.OnGetSource(tablePath) ?? AddNewSource(tablePath);
            if (!canJoin)
                return null;

            Source parent = GetSource(parentPath, true);
            TableDictionary tables = QueryBuilder.Tables;
            ForeignKey foreignKey = parent.Table.FindKey(head)
                ?? (tables.ContainsKey(head) ? parent.Table.FindKey(tables[head]) : null);
            Source source;
            Term condition;
            if (foreignKey != null)
            {
                // The parent refers to the new source: its key columns meet the primary key.
                source = QueryBuilder.Sources.Add(tables[foreignKey.TableKey], tablePath);
                condition = JoinCondition(parent, foreignKey.ColumnNames, source, source.Table.PrimaryKey);
            }
            else
            {
                // The new source refers to the parent.
                source = QueryBuilder.Sources.Add(tables[head], tablePath);
                foreignKey = source.Table.FindKey(parent.Table);
                condition = JoinCondition(parent, parent.Table.PrimaryKey, source, foreignKey.ColumnNames);
            }

            // The relation holding the parent is wrapped in the join, as QueryCommand replays it.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Contains(parent))
                {
                    Join join = new Join(this[i], source, condition);
                    this[i] = join;
                    Changed(Commands.Action.AddJoin, join, string.Format("Join '{0}'", head));
                    break;
                }
            }
            return source;
        }

        /// <summary>
        /// Pairs the columns by position: "source.c1 = parent.p1 AND source.c2 = parent.p2".
        /// </summary>
        private static Term JoinCondition(Source parent, IList parentKeys, Source source, IList sourceKeys)
        {
            Term condition = null;
            for (int i = 0; i < parentKeys.Count; i++)
            {
                Term equal = new Expression(source[(string)sourceKeys[i]], Operator.Equal, parent[(string)parentKeys[i]]);
                condition = condition == null ? equal : new Conjunction(condition, equal);
            }
            return condition;
        }

        /// <summary>
        /// A source that a join of the list already holds is written only inside that join.
        /// </summary>
        protected override SqlBuilder WriteData(SqlBuilder s)
        {
            return WriteElementList(s, List.FindAll(e => !(e is Source) || !List.Exists(r => r != e && ((Relation)r).Contains((Source)e))));
        }
    }
}
