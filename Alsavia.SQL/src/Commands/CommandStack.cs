using System;
using System.Collections.Generic;

namespace Alsavia.SQL.Commands
{
    /// <summary>Represents an UNDO / REDO stack for Commands. This graciously includes nesting.</summary>
    public class CommandStack : List<Command>
    {
        /// <summary>This is the pointer to the past in the Undo stack.</summary>
        int Index;
        /// <summary>
        /// Cleared during replay so changes made by Undo or Redo are not recorded again as new
        /// commands.
        /// </summary>
        private bool Active = true;

        /// <summary>Adds a command if the stack is active.</summary>
        public void Add(Command command)
        {
            if (Active)
            {
                // A new command drops every undone command above Index, so the redo history is
                // lost.
                while (Count > Index)
                    RemoveAt(Count - 1);
                if (command.Action == Action.End)
                {
                    // An End takes the description of its own Begin, skipping nested groups, so a
                    // whole group shows one name in the undo menu.
                    for (int i = Index - 1, depth = 0; i >= 0; i--)
                    {
                        if (this[i].Action == Action.End)
                            depth++;
                        else if (this[i].Action == Action.Begin && depth-- == 0)
                        {
                            command.Description = this[i].Description;
                            break;
                        }
                    }
                }
                base.Add(command);
                Log("Exec");
                // Reads this[Index], the command just appended, since Index has not been advanced
                // yet.
                AdjustNestLevel();
                Index++;
                // Inside a Begin/End group listeners are told once, when the closing End brings
                // the level back to zero.
                if (!Nested)
                    OnUpdate(Operation.Add);
            }
        }

        private Action Action { get { return Command.Action; } }

        private void AdjustNestLevel()
        {
            switch (Action)
            {
                case Action.Begin:
                    NestLevel++;
                    break;
                case Action.End:
                    NestLevel--;
                    break;
            }
        }

        /// <summary>Whether the Undo stack can move forward.</summary>
        public bool CanRedo { get { return Index < Count; } }

        /// <summary>Whether the Undo stack can move backwards.</summary>
        public bool CanUndo { get { return Index > 0; } }

        private Command Command
        {
            get { return this[Index]; }
        }

        private void Apply(bool undo)
        {
            // Undo first decrements Index, so undoing an End lowers the level and undoing its Begin
            // raises it again; replaying the group loops until the level is back at zero.
            AdjustNestLevel();
            Active = false;
            Log(undo ? "Undo" : "Redo");
            Command.Apply(undo);
            Active = true;
        }

        /// <summary>Clears the items in this CommandStack the same way a regular List&lt;T&gt; instance would, while considering certain more complex state.</summary>
        public void Clear()
        {
            // Clears the position but not NestLevel; a clear inside an open group leaves Nested
            // true.
            Index = 0;
            base.Clear();
            OnUpdate(Operation.Clear);
        }

        /// <summary>Whether this CommandStack has any nesting.</summary>
        public bool Nested { get { return NestLevel != 0; } }

        /// <summary>The nest level of the CommandStack.</summary>
        public int NestLevel { get; private set; }

        /// <summary>Gets the description of the command that will be executed upon exec.</summary>
        public string NextCommand
        {
            get { return CanRedo ? Command.Description : string.Empty; }
        }

        /// <summary>Gets the description of the command that will be undone upon undo.</summary>
        public string PreviousCommand
        {
            get { return CanUndo ? this[Index - 1].Description : string.Empty; }
        }

        private void Log(string operation)
        {
        }

        /// <summary>Moves forward in the undo stack, performing the actions identified by successive items.</summary>
        public void Redo()
        {
            if (CanRedo)
            {
                // A Begin raises the nest level, so replay runs on through the group until its End
                // closes it.
                do { Apply(false); Index++; } while (Nested);
                OnUpdate(Operation.Redo);
            }
        }

        /// <summary>Undoes the current command, stepping back in the undo stack until a matching Begin action is found.</summary>
        public void Undo()
        {
            if (CanUndo)
            {
                // Steps back from an End through the whole group until its Begin brings nesting
                // back to zero.
                do { --Index; Apply(true); } while (Nested);
                OnUpdate(Operation.Undo);
            }
        }

        private CommandStackEventHandler update; // keeps our multicast stuff off the interface
        /// <summary>An object's interface for being informedof changein a CommandStack instance.</summary>
        public virtual void OnUpdate(Operation operation)
        {
            if (update != null)
                update(this, new CommandStackEventArgs(operation));
        }

        /// <summary>Occurs when this CommandStack changes.</summary>
        public event CommandStackEventHandler Update
        {
            add
            {
                CommandStackEventHandler subscribers = update;
                CommandStackEventHandler subscribersFinal;
                do
                {
                    subscribersFinal = subscribers;
                    // Lock-free subscription: retries the combine until no other thread has
                    // replaced the delegate in between.
                    CommandStackEventHandler subscribersUpdated = (CommandStackEventHandler)Delegate.Combine(subscribersFinal, value);
                    subscribers = System.Threading.Interlocked.CompareExchange(ref update, subscribersUpdated, subscribersFinal);
                }
                while (subscribers != subscribersFinal);
            }
            remove
            {
                CommandStackEventHandler subscribers = update;
                CommandStackEventHandler subscribersFinal;
                do
                {
                    subscribersFinal = subscribers;
                    CommandStackEventHandler subscribersUpdated = (CommandStackEventHandler)Delegate.Remove(subscribersFinal, value);
                    subscribers = System.Threading.Interlocked.CompareExchange(ref update, subscribersUpdated, subscribersFinal);
                }
                while (subscribers != subscribersFinal);
            }
        }
    }

    /// <summary>A simple high level description of a CommandStack Update event.</summary>
    public class CommandStackEventArgs : EventArgs
    {
        /// <summary>Makes a new instance of CommandStackEventArgs.</summary>
        public CommandStackEventArgs(Operation operation)
        {
            Operation = operation;
        }

        /// <summary>Describes the operation performed on a CommandStack.</summary>
        public Operation Operation { get; private set; }
    }
}
