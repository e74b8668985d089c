/*
 * Edits a try/catch block on the code editor canvas, keeping its try and catch instructions in two
 * stack panels. Each panel reads join, instruction, join, instruction, ..., trailing join, and
 * adding, inserting and removing all keep that pattern. Enumeration hands back only the
 * instructions, and clicks select the block and report to the canvas.
 */
using NorsaVia.BaseClasses;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq ;
using System.Collections.Generic;
using System.Windows.Input;

namespace NorsaVia.UserControls
{
  public partial class CodeEditorTryCatch : ContainerCodeEditorElement
  {
    public override string Description
    {
      get
      {
        return TBLabel.Text;
      }
      set
      {
        TBLabel.Text = value;
      }
    }

    public CodeEditorTryCatch(CodeEditorCanvas CEC, ContainerCodeEditorElement Container, XElement Instruction)
      : base()
    {
      InitializeComponent();

      Canvas = CEC;
      this.Container = Container;
      this.Instruction = Instruction;

      // Each panel starts with a lone join, so an empty branch still has a drop point; every later
      // insert relies on that trailing join.
      SPTryIntructions.Children.Add(new CodeEditorJoin(Canvas, this));
      SPCatchIntructions.Children.Add(new CodeEditorJoin(Canvas, this));
    }

    public void AddTry(CodeEditorElement Instruction)
    {
      // Both inserts land at Count - 1, before the trailing join: [J0] becomes [J1, J0], then [J1,
      // I, J0].
      SPTryIntructions.Children.Insert(SPTryIntructions.Children.Count - 1, new CodeEditorJoin(Canvas, this));
      SPTryIntructions.Children.Insert(SPTryIntructions.Children.Count - 1, Instruction);
    }

    public void AddCatch(CodeEditorElement Instruction)
    {
      SPCatchIntructions.Children.Insert(SPCatchIntructions.Children.Count - 1, new CodeEditorJoin(Canvas, this));
      SPCatchIntructions.Children.Insert(SPCatchIntructions.Children.Count - 1, Instruction);
    }

    /// <summary>
    /// The instruction takes the join's index, then a new join goes in front of it, so inserting at
    /// J0 turns [J1, I, J0] into [J1, I, J2, New, J0].
    /// </summary>
    public override void Insert(CodeEditorJoin CEJ, CodeEditorElement Instruction)
    {
      var Index = SPTryIntructions.Children.IndexOf(CEJ);

      if (Index != -1)
      {
        SPTryIntructions.Children.Insert(Index, Instruction);
        SPTryIntructions.Children.Insert(Index, new CodeEditorJoin(Canvas, this));
      }
      else
      {
        Index = SPCatchIntructions.Children.IndexOf(CEJ);

        SPCatchIntructions.Children.Insert(Index, Instruction);
        SPCatchIntructions.Children.Insert(Index, new CodeEditorJoin(Canvas, this));
      }
    }

    internal override void Remove(CodeEditorElement CEE)
    {
      var Index = SPTryIntructions.Children.IndexOf(CEE);

      if (Index != -1)
      {
        // Stepping back one index removes the instruction's leading join and then, after the
        // shift, the instruction, so [J1, I, J0] becomes [J0].
        Index--;

        SPTryIntructions.Children.RemoveAt(Index);
        SPTryIntructions.Children.RemoveAt(Index);
      }
      else
      {
        Index = SPCatchIntructions.Children.IndexOf(CEE) - 1;

        SPCatchIntructions.Children.RemoveAt(Index);
        SPCatchIntructions.Children.RemoveAt(Index);
      }
    }

    /// <summary>
    /// This block yields nothing from the plain, true-path and false-path enumerations; its
    /// children come only from the try and catch ones.
    /// </summary>
    public override IEnumerable<CodeEditorElement> EnumerateInstructions()
    {
      yield break;
    }

    public override IEnumerable<CodeEditorElement> EnumerateTryInstructions()
    {
      foreach (var E in SPTryIntructions.Children)
      {
        // The as cast skips the join markers.
        var CEE = E as CodeEditorElement;

        if (CEE != null)
          yield return CEE;
      }
    }

    public override IEnumerable<CodeEditorElement> EnumerateCatchInstructions()
    {
      foreach (var E in SPCatchIntructions.Children)
      {
        var CEE = E as CodeEditorElement;

        if (CEE != null)
          yield return CEE;
      }
    }

    public override IEnumerable<CodeEditorElement> EnumerateTruePathInstructions()
    {
      yield break;
    }

    public override IEnumerable<CodeEditorElement> EnumerateFalsePathInstructions()
    {
      yield break;
    }

    internal override void Deselect()
    {
      if (IsSelected)
      {
        IsSelected = false;
        BLabel.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
      }
    }

    /// <summary>
    /// A first click selects the block and tells the canvas; after that only ClickCount above one
    /// reaches the canvas. Marking the event handled stops it reaching enclosing elements.
    /// </summary>
    private void Border_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (!IsSelected)
      {
        IsSelected = true;
        BLabel.Background = new SolidColorBrush(Color.FromRgb(209, 230, 255));
        Canvas.Instruction_MouseDown(this);
      }
      else
      {
        if (e.ClickCount > 1)
          Canvas.Instruction_MouseDownRepeated(this);
      }
      e.Handled = true;
    }
  }
}
