/*
 * Holds one crossword cell's position, text, hint, clue flag and display control, with references
 * that the rest of the program can set to its across and down clue cells and neighbours.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BridaLia
{
  class CWCell
  {
      public Point RemV;
      public Point RemH;
      public Point Own;
      public string Text;
      public string Hint;
      public bool isClue;

      public Control Parent;
      public bool Down;
  
      public CWCell HClue;
      public CWCell VClue;
      public CWCell HNext;
      public CWCell HPrev;
      public CWCell VNext;
      public CWCell VPrev;
      public Point Size;
      public CWCell StartCell;

      public CWCell(Point AOwn, string AText, string AHint, bool AisClue, Control AParent, CWCell AHClue, CWCell AVClue)
      {
        this.Own = AOwn;
        this.Text = AText;
        this.Hint = AHint;
        this.isClue = AisClue;
        this.Parent = AParent;
        // Point is a struct whose fields start at (0,0), so both RemH and RemV are explicitly set
        // to (-1,-1) here.
        RemH.X = RemH.Y = RemV.X = RemV.Y = -1;
        this.HClue=AHClue;
        this.VClue=AVClue;
        HNext=HPrev=VNext=VPrev=null;
      }
    
      /// <summary>
      /// Disposes the control held in Parent, then clears the reference, so a second call finds
      /// null and does nothing.
      /// </summary>
      public void Dispose()
      {
        if(Parent!=null)
          Parent.Dispose();
        Parent=null;
      }
  }
}
