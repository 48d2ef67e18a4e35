/*
 * Implements undo for edits to a document's member records as a list of command objects plus a
 * position in it. Commands.doIt drops any undone commands after the position, appends the new one
 * and runs it against the document. undo reverts the command at the position and steps back. Each
 * command keeps what it needs to revert: an index, and for removal or replacement, the record that
 * was there.
 */
using System;
using System.Collections.Generic;

namespace SEPAmacher
{
    abstract class Cmd
    {
        public abstract void undoIt();
        /// <summary>
        /// Subclasses call this first so doc is set before their undoIt uses it.
        /// </summary>
        public virtual void doIt(SEPAmacherMainDocument doc)
        {
            this.doc = doc;
        }
        public void redoIt()
        {
        }
        protected SEPAmacherMainDocument doc;
    }
    class Commands
    {
        public static Commands Manager;
        /// <summary>
        /// index points at the latest command done, so it starts at -1 while the list is empty.
        /// </summary>
        public Commands()
        {
            commands = new List<Cmd>();
            index = -1;
        }
        public void doIt(SEPAmacherMainDocument doc, Cmd cmd)
        {
            // Drops commands past index, so a new command after an undo discards the redo history:
            // with three commands and index 0, two are removed, the new one is appended and index
            // becomes 1.
            while (commands.Count-1 > index)
            {
                commands.RemoveAt(commands.Count - 1);
            }
            commands.Add(cmd);
            index++;
            cmd.doIt(doc);
        }
        public void undo()
        {
            // At index -1 nothing remains to undo and the call does nothing.
            if(index >= 0 && index < commands.Count)
            {
                commands[index].undoIt();
                index--;
            }
        }
        public void redo()
        {
            // Moves forward only when an undone command is still in the list.
            if( index < commands.Count - 1)
            {
                index++;
                commands[index].redoIt();
            }
        }
        private List<Cmd> commands;
        private int index;
    }
    class CmdPrepareDelete : Cmd
    {
        public int index;
        public CmdPrepareDelete(int index)
        {
            this.index = index;
        }
        public override void doIt(SEPAmacherMainDocument doc)
        {
            base.doIt(doc);
            doc.toogleMitgliedDelete(index);
        }
        /// <summary>
        /// Calls the same method as doIt, so undo depends on that call reversing itself when
        /// repeated.
        /// </summary>
        public override void undoIt()
        {
            doc.toogleMitgliedDelete(index);
        }
    }
    class CmdEnable : Cmd
    {
        public int index;
        public CmdEnable(int index)
        {
            this.index = index;
        }
        public override void doIt(SEPAmacherMainDocument doc)
        {
            base.doIt(doc);
            doc.toogleMitgliedEnable(index);
        }
        /// <summary>
        /// Reverts by repeating the doIt call, as CmdPrepareDelete does.
        /// </summary>
        public override void undoIt()
        {
            doc.toogleMitgliedEnable(index);
        }
    }

    class CmdDelete : Cmd
    {
        public int index;
        public Mitgliedsdaten altDaten;
        public CmdDelete(int index)
        {
            this.index = index;
        }
        public override void doIt(SEPAmacherMainDocument doc)
        {
            base.doIt(doc);
            // What getMitgliedAt returns is saved before removal so undo can insert it back at the
            // same index.
            altDaten = doc.getMitgliedAt(index);
            doc.RemoveMitgliedAt(index);
        }
        public override void undoIt()
        {
            doc.InsertMitgliedAt(index, altDaten);
        }
    }
    class CmdChangeData : Cmd
    {
        public int index;
        public Mitgliedsdaten altDaten;
        public Mitgliedsdaten neuDaten;
        public CmdChangeData(int index, Mitgliedsdaten neueDaten)
        {
            this.index = index;
            this.neuDaten = neueDaten;
        }
        public override void doIt(SEPAmacherMainDocument doc)
        {
            base.doIt(doc);
            // The replaced record is saved first so undo can put it back at the same index.
            altDaten = doc.getMitgliedAt(index);
            doc.ReplaceMitgliedAt(index, neuDaten);
        }
        public override void undoIt()
        {
            // Nothing is restored if doIt never ran or found no record at the index.
            if( altDaten != null)
            doc.ReplaceMitgliedAt(index, altDaten);
        }
    }
    class CmdAddData : Cmd
    {
        public int index;
        public Mitgliedsdaten neuDaten;
        public CmdAddData(int index, Mitgliedsdaten neueDaten)
        {
            this.index = index;
            this.neuDaten = neueDaten;
        }
        public override void doIt(SEPAmacherMainDocument doc)
        {
            base.doIt(doc);
            doc.addMitglied(neuDaten);
            // The constructor's index is replaced by the position found after adding, since
            // addMitglied is not told where to place the record.
            index = doc.getMitgliedIndex(neuDaten);
        }
        public override void undoIt()
        {
            throw new Exception("todo");
        }
    }
}
