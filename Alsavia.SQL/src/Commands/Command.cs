using System;

namespace Alsavia.SQL.Commands
{
    /// <summary>Represents some action in a CommandStack that can be undone.</summary>
    public abstract class Command
    {
        /// <summary>Creates a new instance of the Command class.</summary>
        /// <param name="context">The parent of this Command.</param>
        /// <param name="action">The action to perform for this Command.</param>
        /// <param name="data">The data needed to undo this action.</param>
        /// <param name="description">A string to display describing this command, e.g. "Undo Add Column"</param>
        protected Command(object context, Action action, object data, string description)
        {
            Context = context;
            Action = action;
            Data = data;
            Description = description;
        }

        /// <summary>The Action for a Command.</summary>
        public Action Action { get; private set; }

        /// <summary>The parent object that defines a Command.</summary>
        public object Context { get; private set; }

        /// <summary>Data used in undo/redo operations on a parent's state.</summary>
        public object Data { get; protected set; }

        /// <summary>Gets the data as a string, or empty string if Data is null.</summary>
        protected virtual string DataString { get { return Data == null ? string.Empty : Data.ToString(); } }

        /// <summary>A description of this Command for display.</summary>
        public string Description { get; set; }

        /// <summary>
        /// Lets the stack replay one command in either direction with a single call.
        /// </summary>
        internal void Apply(bool undo)
        {
            if (undo)
                Undo();
            else
                Redo();
        }

        /// <summary>To read.</summary>
        public override string ToString()
        {
            // Example: an AddElement command holding a column term prints as AddElement(sql text
            // of that term).
            return string.Format("{0}({1})", Action, DataString);
        }

        protected internal abstract void Redo();

        protected internal abstract void Undo();
    }
}
