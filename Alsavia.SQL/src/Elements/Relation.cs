namespace Alsavia.SQL.Elements
{
    /// <summary>
    /// An entry of the FROM clause: a single source or a join of relations.
    /// </summary>
    public abstract class Relation : Element
    {
        /// <summary>
        /// Gets the leftmost source of this relation.
        /// </summary>
        public abstract Source FirstSource { get; }

        /// <summary>
        /// Determines whether this relation is, or joins, the specified source.
        /// </summary>
        protected internal abstract bool Contains(Source source);

        /// <summary>
        /// Returns the source of this relation that stands for the table path, or null.
        /// </summary>
        protected internal abstract Source FindSource(string tablePath);
    }
}
