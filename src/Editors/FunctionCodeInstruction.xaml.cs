/*
 * Child window for creating or editing one instruction in a function body of the code editor; the
 * instruction is held as an XElement. A property list holds the description, scope and target, and
 * an expression editor holds the instruction's value, condition or call parameters. The first
 * constructor prepares a blank editor and remembers the canvas, container and join where the new
 * instruction will go. The second loads an existing element's attributes and child expressions
 * into the controls and keeps a deep copy so a cancel can restore it. Both constructors reduce the
 * instruction kind to one menu label in Instruction, which Handle_MouseUp and
 * PLDetalhes_OnValueChanged switch on. On Confirm the input is validated, then a resource template
 * is filled, parsed and inserted, or the existing element is rewritten in place and its shown
 * description recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

using NorsaVia.BaseClasses;
using NorsaVia.Parsers;
using NorsaVia.UserControls;
using NorsaVia.Utils;

namespace NorsaVia.Editors
{
    public partial class FunctionCodeInstruction : ChildWindowPane
    {
        /// <summary>
        /// Set when a button Border takes mouse capture on press. Handle_MouseUp acts only while
        /// this is true, and Handle_LostMouseCapture clears it, so a press whose capture was taken
        /// away never triggers an action.
        /// </summary>
        private Boolean IsMouseCaptured;
        /// <summary>
        /// Deep copy of the edited instruction element, made by the XElement copy constructor in
        /// the edit constructor. OnCloseTopLevel assigns it back to CEE. The new-instruction
        /// constructor never sets it, so it stays null there.
        /// </summary>
        private XElement XEBackup;
        /// <summary>
        /// The scope and function contexts are passed unchanged to every Discover, Normalize,
        /// Denormalize and Graphical call, so lists, scope conversions and parsed expressions all
        /// resolve against the same function.
        /// </summary>
        private String ScopeContext;
        private String FunctionContext;
        /// <summary>
        /// Menu label of the instruction kind, such as "Set Variable" or "Exit Function". The first
        /// constructor receives it directly, and the second derives it from the element name, so
        /// every later switch sees one set of labels.
        /// </summary>
        private String Instruction;

        /// <summary>
        /// Code editor element being edited. It is null for a new instruction until Confirm builds
        /// and inserts one. After that it is non-null, so a later Confirm takes the update path and
        /// OnCloseTopLevel has something to act on.
        /// </summary>
        private CodeEditorElement CEE;
        /// <summary>
        /// CEC, CCEE and CEJ together name where a new instruction goes: the canvas, an optional
        /// container (null means directly in the canvas) and the join inside it. They are only set
        /// by the first constructor and are cleared after insertion.
        /// </summary>
        private CodeEditorCanvas CEC;
        private ContainerCodeEditorElement CCEE;
        private CodeEditorJoin CEJ;
        /// <summary>
        /// Main window, used by join double-clicks to offer value or logical expressions to add.
        /// </summary>
        private NorsaViaWindow ADPW;
        /// <summary>
        /// Set only by the edit constructor and false otherwise. When true, the property controls
        /// are created read-only, and Confirm, Remove and join double-clicks only show the
        /// read-only message.
        /// </summary>
        private Boolean ReadOnly;

        /// <summary>
        /// Expression node last selected in EECExpression. The Edit and Remove buttons act on it
        /// and are shown only while a selection has been made.
        /// </summary>
        private ExpressionEditorElement CurrentExpressionItem;

        //---------------------------------------------------------------------

        public FunctionCodeInstruction(NorsaViaWindow ADPW, String Title, String ScopeContext, String FunctionContext, String Instruction, CodeEditorCanvas CEC, ContainerCodeEditorElement CCEE, CodeEditorJoin CEJ) : base()
        {
            // Runs first because the switch below fills PLDetalhes, EECExpression, RDProperties
            // and the text blocks, all declared in the XAML.
            InitializeComponent();

            //-

            this.ScopeContext = ScopeContext;
            this.FunctionContext = FunctionContext;
            this.Instruction = Instruction;

            this.CEC = CEC;
            this.CCEE = CCEE;
            this.CEJ = CEJ;

            this.ADPW = ADPW;

            //-

            String MenuName;
            // Begin node that becomes the root of the expression tree for kinds that have a value
            // or condition.
            ExpressionEditorBegin EEB;

            // Each case sets the property row height, adds empty properties, and prepares or hides
            // the expression area. A label outside the list throws before the title is set.
            switch (Instruction)
            {
                // The property row is 100 high because three properties are added; kinds with only
                // a Description use 34.
                case "Set Variable":

                    //-

                    MenuName = "Set Variable";

                    //-

                    RDProperties.Height = new GridLength(100);
                    
                    // Every property starts empty and editable. Scope is offered the list from
                    // Discover.VariableScopes. Variable starts with an empty list, which
                    // PLDetalhes_OnValueChanged fills once a scope is chosen.
                    PLDetalhes.AddProperty("Description", "", false);
                    PLDetalhes.AddProperty("Scope", "", Discover.VariableScopes(ScopeContext, true), false);
                    PLDetalhes.AddProperty("Variable", "", new List<String>(), false);
                    
                    //-

                    TBSubAreaTitle.Text = "Value Expression";
                    
                    EECExpression.Visibility = Visibility.Visible;

                    // Root node with no parent and no instruction element. The Value type makes
                    // its join accept value expressions, and EECExpression.Set makes it the
                    // editor's tree.
                    EEB = new ExpressionEditorBegin(EECExpression, null, null, ExpressionEditorJoin.TypeEnum.Value);
                    EEB.Description = "Start";

                    EECExpression.Set(EEB);

                    //-

                    break;

                // Only a Description property is added. The expression edited here is the returned
                // value, and Confirm allows it to be left empty.
                case "Exit Function":

                    //-

                    MenuName = "Exit Function";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", "", false);

                    //-

                    TBSubAreaTitle.Text = "Value Expression";
                    
                    EECExpression.Visibility = Visibility.Visible;

                    EEB = new ExpressionEditorBegin(EECExpression, null, null, ExpressionEditorJoin.TypeEnum.Value);
                    EEB.Description = "Start";

                    EECExpression.Set(EEB);

                    //-

                    break;

                // No expression tree is built yet because the parameters depend on the chosen
                // function. Only the no-function notice is shown, and PLDetalhes_OnValueChanged
                // builds the parameter editor once Function changes.
                case "Call Function":

                    //-

                    MenuName = "Call Function";

                    //-

                    RDProperties.Height = new GridLength(100);
                    
                    PLDetalhes.AddProperty("Description", "", false);
                    PLDetalhes.AddProperty("Scope", "", Discover.FunctionScopes(ScopeContext), false);
                    PLDetalhes.AddProperty("Function", "", new List<String>(), false);

                    //-

                    TBSubAreaTitle.Text = "Parameters";

                    TBNoFunction.Visibility = Visibility.Visible;

                    //-

                    break;

                // If and Loop use a Logical root, so their joins take logical expressions. Confirm
                // stores the result under the template's Condition child instead of directly under
                // the instruction.
                case "If":

                    //-

                    MenuName = "If";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", "", false);

                    //-

                    TBSubAreaTitle.Text = "Logical Expression";
                   
                    EECExpression.Visibility = Visibility.Visible;

                    EEB = new ExpressionEditorBegin(EECExpression, null, null, ExpressionEditorJoin.TypeEnum.Logical);
                    EEB.Description = "Start";

                    EECExpression.Set(EEB);

                    //-

                    break;

                case "Loop":

                    //-

                    MenuName = "Loop";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", "", false);

                    //-

                    TBSubAreaTitle.Text = "Logical Expression";

                    EECExpression.Visibility = Visibility.Visible;

                    EEB = new ExpressionEditorBegin(EECExpression, null, null, ExpressionEditorJoin.TypeEnum.Logical);
                    EEB.Description = "Start";

                    EECExpression.Set(EEB);

                    //-

                    break;

                // Next Step Loop, Exit Loop and Try/Catch carry only a description. Their subtitle
                // and expression editor are hidden, and Confirm skips expression validation for
                // them.
                case "Next Step Loop":

                    //-

                    MenuName = "Next Step Loop";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", "", false);

                    //-

                    GSubTitle.Visibility = Visibility.Collapsed;
                    EECExpression.Visibility = Visibility.Collapsed;

                    //-

                    break;

                case "Exit Loop":

                    //-

                    MenuName = "Exit Loop";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", "", false);

                    //-

                    GSubTitle.Visibility = Visibility.Collapsed;
                    EECExpression.Visibility = Visibility.Collapsed;

                    //-

                    break;

                case "Try/Catch":

                    //-

                    MenuName = "Try/Catch";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", "", false);

                    //-

                    GSubTitle.Visibility = Visibility.Collapsed;
                    EECExpression.Visibility = Visibility.Collapsed;

                    //-

                    break;

                default:

                    // An unknown label makes the constructor throw ArgumentOutOfRangeException, so
                    // no window is produced.
                    throw(new ArgumentOutOfRangeException("'" + Instruction + "' is not a recognized instruction."));
            }

            //-

            TBTitle.Text = Title + MenuName + " [Instruction]";
        }

        /// <summary>
        /// Edit constructor. It reads the kind from the element name of CEE.Instruction and fills
        /// the controls from that element. Each case reads the attributes it needs with
        /// Attribute(...).Value directly, so those attributes must exist on the element.
        /// </summary>
        public FunctionCodeInstruction(NorsaViaWindow ADPW, String Title, String ScopeContext, String FunctionContext, CodeEditorElement CEE, Boolean ReadOnly) : base()
        {
            InitializeComponent();

            //-

            XElement XE = CEE.Instruction;

            // The copy is made before anything else touches the element, so it reflects the
            // instruction as it was when the window opened. Confirm later rewrites the live
            // element, not this copy.
            XEBackup = new XElement(XE);

            this.ScopeContext = ScopeContext;
            this.FunctionContext = FunctionContext;

            this.CEE = CEE;

            this.ADPW = ADPW;
            this.ReadOnly = ReadOnly;

            //-

            String MenuName;
            ExpressionEditorBegin EEB;

            // Element names map to labels: SetVariable to Set Variable, Return to Exit Function,
            // CallFunction to Call Function, Continue to Next Step Loop, Break to Exit Loop and
            // TryCatch to Try/Catch. If and Loop keep their names.
            switch (XE.Name.LocalName)
            {
                case "SetVariable":

                    //-

                    MenuName = "Set Variable";

                    // Fills the Instruction field here, so Confirm and PLDetalhes_OnValueChanged
                    // dispatch exactly as for a new instruction of the same kind.
                    Instruction = "Set Variable";

                    //-

                    RDProperties.Height = new GridLength(100);

                    PLDetalhes.AddProperty("Description", XE.Attribute("Description").Value, ReadOnly);
                    // The Scope box shows the value converted by Normalize.Scope. The next line
                    // passes the raw stored attribute to Discover.Variables, because Discover
                    // takes the stored form, as PLDetalhes_OnValueChanged does after
                    // Denormalize.Scope.
                    PLDetalhes.AddProperty("Scope", Normalize.Scope(ScopeContext, XE.Attribute("Scope").Value), Discover.VariableScopes(ScopeContext, true), ReadOnly);
                    PLDetalhes.AddProperty("Variable", XE.Attribute("Variable").Value, Discover.Variables(ScopeContext, FunctionContext, XE.Attribute("Scope").Value), ReadOnly);

                    //-

                    TBSubAreaTitle.Text = "Value Expression";

                    EECExpression.Visibility = Visibility.Visible;

                    //-

                    EEB = new ExpressionEditorBegin(EECExpression, null, XE, ExpressionEditorJoin.TypeEnum.Value);
                    EEB.Description = "Start";

                    // Only the first child element is parsed as the value. With no children the
                    // Start node keeps an empty join. A parse failure shows a message and also
                    // leaves the join empty, so the window still opens and the expression can be
                    // rebuilt.
                    if (XE.HasElements)
                    {

                        try
                        {

                            EEB.Set(Graphical.ParseValueExpression(ScopeContext, FunctionContext, EECExpression, EEB, XE.Elements().First()));

                        }
                        catch (Exception)
                        {

                            NorsaViaMessageBox.ShowExpressionParseError();

                        }
                    }

                    EECExpression.Set(EEB);

                    //-

                    break;

                // Return stores its optional value as the first child, in the same way as
                // SetVariable.
                case "Return":

                    //-

                    MenuName = "Exit Function";

                    Instruction = "Exit Function";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", XE.Attribute("Description").Value, ReadOnly);

                    //-

                    TBSubAreaTitle.Text = "Value Expression";

                    EECExpression.Visibility = Visibility.Visible;

                    //-

                    EEB = new ExpressionEditorBegin(EECExpression, null, XE, ExpressionEditorJoin.TypeEnum.Value);
                    EEB.Description = "Start";

                    // A Return saved without a value has no child elements, so parsing is skipped
                    // and the Start join stays empty.
                    if (XE.HasElements)
                    {

                        try
                        {

                            EEB.Set(Graphical.ParseValueExpression(ScopeContext, FunctionContext, EECExpression, EEB, XE.Elements().First()));

                        }
                        catch (Exception)
                        {

                            NorsaViaMessageBox.ShowExpressionParseError();

                        }

                    }

                    EECExpression.Set(EEB);

                    //-

                    break;

                case "CallFunction":

                    //-

                    MenuName = "Call Function";

                    Instruction = "Call Function";

                    //-

                    RDProperties.Height = new GridLength(100);

                    PLDetalhes.AddProperty("Description", XE.Attribute("Description").Value, ReadOnly);
                    // As with SetVariable, Scope is shown normalized while Discover.Functions and
                    // Discover.FunctionParameters get the raw stored attribute.
                    PLDetalhes.AddProperty("Scope", Normalize.Scope(ScopeContext, XE.Attribute("Scope").Value), Discover.FunctionScopes(ScopeContext), ReadOnly);
                    PLDetalhes.AddProperty("Function", XE.Attribute("Function").Value, Discover.Functions(ScopeContext, XE.Attribute("Scope").Value), ReadOnly);

                    //-

                    TBSubAreaTitle.Text = "Parameters";

                    // An empty Function selection after the box has been filled means the stored
                    // function is not in the discovered list. The else branch then reports a parse
                    // error and shows the no-function state instead of parameters.
                    if (((ComboBox)PLDetalhes.GetProperty("Function")).SelectedIndex != -1)
                    {

                        // The order of this list fixes the parameter slots, and the stored
                        // children are matched to it by position.
                        List<StringPair> Parameters = Discover.FunctionParameters(ScopeContext, XE.Attribute("Scope").Value, XE.Attribute("Function").Value);

                        // A function with no parameters shows the no-parameters notice and leaves
                        // the expression editor hidden with no tree.
                        if (Parameters.Count == 0)
                        {

                            TBNoParameters.Visibility = Visibility.Visible;

                        }
                        else
                        {

                            EECExpression.Visibility = Visibility.Visible;

                            // Parameter node with one slot per entry in Parameters. Starter marks
                            // it as the root node rather than a nested call.
                            ExpressionEditorWithParameters EEWP = new ExpressionEditorWithParameters(EECExpression, null, Parameters, XE, ExpressionEditorJoin.TypeEnum.Value);
                            EEWP.Description = "Start";
                            EEWP.Starter = true;

                            Int32 Index = 0;

                            // Children are matched to slots by position. Example: with 2
                            // parameters and 3 children, children 0 and 1 fill slots 0 and 1, then
                            // Index equals Parameters.Count, the too-many error shows and the loop
                            // stops. With 1 child, slot 1 stays empty.
                            foreach (XElement ParameterExpression in XE.Elements())
                            {

                                if (Index != Parameters.Count)
                                {

                                    try
                                    {

                                        // A failed parse leaves that slot empty, and Index still
                                        // advances below, so later children keep their positions.
                                        EEWP.SetParameter(Index, Graphical.ParseValueExpression(ScopeContext, FunctionContext, EECExpression, EEWP, ParameterExpression));

                                    }
                                    catch (Exception)
                                    {

                                        NorsaViaMessageBox.ShowInstructionParseError();

                                    }

                                    //-

                                    Index = Index + 1;

                                }
                                else
                                {

                                    NorsaViaMessageBox.ShowTooManyParametersError();

                                    //-

                                    break;

                                }
                            }

                            EECExpression.Set(EEWP);

                        }
                    }
                    else
                    {

                        // The instruction keeps its stored attributes, but no parameter tree is
                        // built. The Function box must be changed before Confirm can pass.
                        NorsaViaMessageBox.ShowExpressionParseError();

                        //-

                        TBNoFunction.Visibility = Visibility.Visible;

                        TBNoParameters.Visibility = Visibility.Collapsed;
                        EECExpression.Visibility = Visibility.Collapsed;
                    }

                    //-

                    break;

                case "If":

                    //-

                    MenuName = "If";

                    // If keeps its condition inside a Condition child element, which the code
                    // expects to be present.
                    Instruction = "If";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", XE.Attribute("Description").Value, ReadOnly);

                    //-

                    TBSubAreaTitle.Text = "Logical Expression";
                    
                    EECExpression.Visibility = Visibility.Visible;

                    //-

                    EEB = new ExpressionEditorBegin(EECExpression, null, XE, ExpressionEditorJoin.TypeEnum.Logical);
                    EEB.Description = "Start";

                    // Only the first element inside Condition is parsed. An empty Condition leaves
                    // the Start join empty for the user to fill.
                    if (XE.Element("Condition").HasElements)
                    {

                        try
                        {

                            EEB.Set(Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, EEB, XE.Element("Condition").Elements().First()));

                        }
                        catch (Exception)
                        {

                            NorsaViaMessageBox.ShowExpressionParseError();

                        }
                    }

                    EECExpression.Set(EEB);

                    //-

                    break;

                case "Loop":

                    //-

                    MenuName = "Loop";

                    Instruction = "Loop";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", XE.Attribute("Description").Value, ReadOnly);

                    //-

                    TBSubAreaTitle.Text = "Logical Expression";

                    EECExpression.Visibility = Visibility.Visible;

                    //-

                    EEB = new ExpressionEditorBegin(EECExpression, null, XE, ExpressionEditorJoin.TypeEnum.Logical);
                    EEB.Description = "Start";

                    // Same Condition layout and parsing as If.
                    if (XE.Element("Condition").HasElements)
                    {

                        try
                        {

                            EEB.Set(Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, EEB, XE.Element("Condition").Elements().First()));

                        }
                        catch (Exception)
                        {

                            NorsaViaMessageBox.ShowExpressionParseError();

                        }
                    }

                    EECExpression.Set(EEB);

                    //-

                    break;


                // Continue, Break and TryCatch need only their Description attribute. No children
                // are read.
                case "Continue":

                    //-

                    MenuName = "Next Step Loop";

                    Instruction = "Next Step Loop";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", XE.Attribute("Description").Value, ReadOnly);

                    //-

                    GSubTitle.Visibility = Visibility.Collapsed;
                    EECExpression.Visibility = Visibility.Collapsed;

                    //-

                    break;

                case "Break":

                    //-

                    MenuName = "Exit Loop";

                    Instruction = "Exit Loop";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", XE.Attribute("Description").Value, ReadOnly);

                    //-

                    GSubTitle.Visibility = Visibility.Collapsed;
                    EECExpression.Visibility = Visibility.Collapsed;

                    //-

                    break;

                case "TryCatch":

                    //-

                    MenuName = "Try/Catch";

                    Instruction = "Try/Catch";

                    //-

                    RDProperties.Height = new GridLength(34);

                    PLDetalhes.AddProperty("Description", XE.Attribute("Description").Value, ReadOnly);

                    //-

                    GSubTitle.Visibility = Visibility.Collapsed;
                    EECExpression.Visibility = Visibility.Collapsed;

                    //-

                    break;

                default:

                    // Any other element name throws, so the window cannot open for an instruction
                    // kind it does not handle.
                    throw(new ArgumentOutOfRangeException("'" + XE.Name.LocalName + "' is not a recognized instruction."));
            }

            //-

            TBTitle.Text = Title + MenuName + " [Instruction]";
        }

        //---------------------------------------------------------------------

        internal override void OnCloseTopLevel()
        {
            // Only an edit has something to restore. The copy taken at construction becomes CEE's
            // instruction element again; a window for a new instruction has CEE null until Confirm
            // inserts one.
            if (CEE != null)
            {

                CEE.Instruction = XEBackup;
            }
        }

        /// <summary>
        /// Press phase of the Borders used as buttons. The Border is highlighted and captures the
        /// mouse, so its MouseUp arrives here even when the pointer is released outside it.
        /// </summary>
        private void Handle_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            Border B = (Border)sender;

            B.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216));

            // While captured, release events go to this Border wherever the pointer is, which lets
            // Handle_MouseUp compare the release point with the Border's bounds.
            Mouse.Capture(B);

            //-

            IsMouseCaptured = true;
        }

        private void Handle_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            // Only a press that began on one of these Borders and still holds capture counts as a
            // click.
            if (IsMouseCaptured)
            {
                IsMouseCaptured = false;

                //-

                Mouse.Capture(null);

                //-

                Border B = (Border)sender;

                // ClearValue removes the highlight set on press, so the background falls back to
                // whatever the XAML or style gives it instead of a hard-coded colour.
                B.ClearValue(Border.BackgroundProperty);

                //-

                Point P = Mouse.GetPosition(B);

                // The position is relative to the Border. Example: for an 80 by 24 Border, a
                // release at (85, 10) fails X < ActualWidth and does nothing, so dragging off a
                // button cancels the click.
                if (P.X >= 0 && P.Y >= 0 && P.X < B.ActualWidth && P.Y < B.ActualHeight)
                {

                    XElement XE;

                    // Each button Border's Tag names its action: Confirm, Edit, Remove or Cancel.
                    switch (B.Tag.ToString())
                    {
                        case "Confirm":

                            // A read-only window refuses before any validation, and the window
                            // stays open.
                            if (ReadOnly)
                            {

                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();

                                return;
                            }

                            // Each case validates first, then creates or updates. A failed check
                            // shows one message and returns, which leaves the window open with all
                            // input intact.
                            switch (Instruction)
                            {
                                case "Set Variable":

                                    // Checks run in a fixed order (Scope, then Variable, then the
                                    // expression), and only the first failure is reported.
                                    if (((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedIndex == -1)
                                    {

                                        NorsaViaMessageBox.ShowEditorValidationError("The 'Scope' property must be specified.");

                                        return;
                                    }
                                    else
                                    {

                                        if (((ComboBox)PLDetalhes.GetProperty("Variable")).SelectedIndex == -1)
                                        {

                                            NorsaViaMessageBox.ShowEditorValidationError("The 'Variable' property must be specified.");

                                            return;
                                        }
                                        else
                                        {

                                            // This call passes false. Exit Function passes true
                                            // and then accepts an empty first parameter, while
                                            // this path always unparses parameter 0.
                                            if (!(EECExpression.CheckExpression(false)))
                                            {

                                                NorsaViaMessageBox.ShowEditorValidationError("The expression is incomplete.");

                                                return;
                                            }
                                            else
                                            {

                                                if (CEE == null)
                                                {

                                                    // A new instruction starts from the SetVariable
                                                    // resource template, which must contain the
                                                    // attributes set below. Scope is stored in
                                                    // denormalized form, and parameter 0, the root's
                                                    // slot, becomes the single child element.
                                                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/SetVariable.xml", UriKind.Relative)).Stream);
                                                    XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);
                                                    XE.Attribute("Scope").SetValue(Denormalize.Scope(ScopeContext, (String)((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedValue));
                                                    XE.Attribute("Variable").SetValue((String)((ComboBox)PLDetalhes.GetProperty("Variable")).SelectedValue);
                                                    XE.Add(Graphical.UnparseExpression(EECExpression.GetParameter(0)));

                                                    // Graphical.ParseInstruction turns the finished XML
                                                    // into a code editor element, using the canvas and
                                                    // container as its context, before it is inserted at
                                                    // CEJ.
                                                    CEE = Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, CCEE, XE);

                                                    // A null container means the join belongs to the
                                                    // canvas itself; otherwise the container owns the
                                                    // join and receives the insertion.
                                                    if (CCEE == null)
                                                    {

                                                        CEC.Insert(CEJ, CEE);
                                                    }
                                                    else
                                                    {

                                                        CCEE.Insert(CEJ, CEE);
                                                    }

                                                    //-

                                                    CEC = null;
                                                    // The insertion target is cleared once used. CEE is
                                                    // now set, so any later Confirm updates this element
                                                    // instead of inserting a second one.
                                                    CCEE = null;
                                                    CEJ = null;
                                                }
                                                else
                                                {

                                                    // An edit rewrites the live element so CEE keeps the
                                                    // same object. ReplaceNodes with no arguments drops
                                                    // every child node but keeps attributes, so after
                                                    // the Add there is exactly one value child, and
                                                    // CEE.Description is then recomputed from the
                                                    // element.
                                                    XE = CEE.Instruction;
                                                    XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);
                                                    XE.Attribute("Scope").SetValue(Denormalize.Scope(ScopeContext, (String)((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedValue));
                                                    XE.Attribute("Variable").SetValue((String)((ComboBox)PLDetalhes.GetProperty("Variable")).SelectedValue);
                                                    XE.ReplaceNodes();
                                                    XE.Add(Graphical.UnparseExpression(EECExpression.GetParameter(0)));

                                                    //-

                                                    CEE.Description = Graphical.GetInstructionDescription(ScopeContext, FunctionContext, XE);

                                                }

                                                //-

                                                CW.Close(this);
                                            }
                                        }
                                    }

                                    break;

                                case "Call Function":

                                    // Call Function is validated in the same order: Scope, then
                                    // Function, then the parameter expressions.
                                    if (((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedIndex == -1)
                                    {

                                        NorsaViaMessageBox.ShowEditorValidationError("The 'Scope' property must be specified.");

                                        return;
                                    }
                                    else
                                    {

                                        if (((ComboBox)PLDetalhes.GetProperty("Function")).SelectedIndex == -1)
                                        {

                                            NorsaViaMessageBox.ShowEditorValidationError("The 'Function' property must be specified.");

                                            return;
                                        }
                                        else
                                        {

                                            if (!(EECExpression.CheckExpression(false)))
                                            {

                                                NorsaViaMessageBox.ShowEditorValidationError("The expression is incomplete.");

                                                return;
                                            }
                                            else
                                            {

                                                if (CEE == null)
                                                {

                                                    // Parameters are appended in EnumerateParameters
                                                    // order, so the nth child matches the nth parameter,
                                                    // which is how the edit constructor reads them back.
                                                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/CallFunctionInstruction.xml", UriKind.Relative)).Stream);
                                                    XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);
                                                    XE.Attribute("Scope").SetValue(Denormalize.Scope(ScopeContext, (String)((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedValue));
                                                    XE.Attribute("Function").SetValue((String)((ComboBox)PLDetalhes.GetProperty("Function")).SelectedValue);

                                                    foreach (ExpressionEditorElement EE in EECExpression.EnumerateParameters())
                                                    {

                                                        XE.Add(Graphical.UnparseExpression(EE));
                                                    }

                                                    //-

                                                    CEE = Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, CCEE, XE);

                                                    if (CCEE == null)
                                                    {

                                                        CEC.Insert(CEJ, CEE);
                                                    }
                                                    else
                                                    {

                                                        CCEE.Insert(CEJ, CEE);
                                                    }

                                                    //-

                                                    CEC = null;
                                                    CCEE = null;
                                                    CEJ = null;
                                                }
                                                else
                                                {

                                                    XE = CEE.Instruction;
                                                    XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);
                                                    XE.Attribute("Scope").SetValue(Denormalize.Scope(ScopeContext, (String)((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedValue));
                                                    XE.Attribute("Function").SetValue((String)((ComboBox)PLDetalhes.GetProperty("Function")).SelectedValue);
                                                    // RemoveNodes clears the old parameter children
                                                    // while keeping attributes, so a change of function
                                                    // leaves no stale arguments behind.
                                                    XE.RemoveNodes();

                                                    foreach (ExpressionEditorElement EE in EECExpression.EnumerateParameters())
                                                    {

                                                        XE.Add(Graphical.UnparseExpression(EE));
                                                    }

                                                    //-

                                                    CEE.Description = Graphical.GetInstructionDescription(ScopeContext, FunctionContext, XE);

                                                }

                                                //-

                                                CW.Close(this);
                                            }
                                        }
                                    }

                                    break;

                                case "Exit Function":

                                    // Passes true; the code below then copes with an empty root
                                    // slot, where Return gets no child at all.
                                    if (!(EECExpression.CheckExpression(true)))
                                    {

                                        NorsaViaMessageBox.ShowEditorValidationError("The expression is incomplete.");

                                        return;
                                    }
                                    else
                                    {

                                        if (CEE == null)
                                        {

                                            XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Return.xml", UriKind.Relative)).Stream);
                                            XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);

                                            // When the slot is empty, the Return element is saved
                                            // without children, and reopening it skips parsing
                                            // because HasElements is false.
                                            ExpressionEditorElement EE = EECExpression.GetParameter(0);

                                            if (EE != null)
                                            {

                                                XE.Add(Graphical.UnparseExpression(EE));
                                            }

                                            //-

                                            CEE = Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, CCEE, XE);

                                            if (CCEE == null)
                                            {

                                                CEC.Insert(CEJ, CEE);
                                            }
                                            else
                                            {

                                                CCEE.Insert(CEJ, CEE);
                                            }

                                            //-

                                            CEC = null;
                                            CCEE = null;
                                            CEJ = null;
                                        }
                                        else
                                        {

                                            XE = CEE.Instruction;
                                            XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);
                                            // Old value removed first, so the element ends with
                                            // zero or one child depending on whether a value was
                                            // given.
                                            XE.RemoveNodes();

                                            ExpressionEditorElement EE = EECExpression.GetParameter(0);

                                            if (EE != null)
                                            {

                                                XE.Add(Graphical.UnparseExpression(EE));
                                            }

                                            //-

                                            CEE.Description = Graphical.GetInstructionDescription(ScopeContext, FunctionContext, XE);

                                        }

                                        //-

                                        CW.Close(this);
                                    }

                                    break;

                                case "Next Step Loop":

                                    // No validation is needed because only the description can be
                                    // edited for this kind.
                                    if (CEE == null)
                                    {

                                        XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Continue.xml", UriKind.Relative)).Stream);
                                        XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);

                                        //-

                                        CEE = Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, CCEE, XE);

                                        if (CCEE == null)
                                        {

                                            CEC.Insert(CEJ, CEE);
                                        }
                                        else
                                        {

                                            CCEE.Insert(CEJ, CEE);
                                        }

                                        //-

                                        CEC = null;
                                        CCEE = null;
                                        CEJ = null;
                                    }
                                    else
                                    {

                                        // Only the Description attribute is rewritten. The
                                        // element's children are left unchanged.
                                        XE = CEE.Instruction;
                                        XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);

                                        //-

                                        CEE.Description = Graphical.GetInstructionDescription(ScopeContext, FunctionContext, XE);

                                    }

                                    //-

                                    CW.Close(this);

                                    break;

                                case "Exit Loop":

                                    if (CEE == null)
                                    {

                                        XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Break.xml", UriKind.Relative)).Stream);
                                        XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);

                                        //-

                                        CEE = Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, CCEE, XE);

                                        if (CCEE == null)
                                        {

                                            CEC.Insert(CEJ, CEE);
                                        }
                                        else
                                        {

                                            CCEE.Insert(CEJ, CEE);
                                        }

                                        //-

                                        CEC = null;
                                        CCEE = null;
                                        CEJ = null;
                                    }
                                    else
                                    {

                                        // Same update as Next Step Loop: the description is
                                        // rewritten and the shown text recomputed.
                                        XE = CEE.Instruction;
                                        XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);

                                        //-

                                        CEE.Description = Graphical.GetInstructionDescription(ScopeContext, FunctionContext, XE);

                                    }

                                    //-

                                    CW.Close(this);

                                    break;

                                case "Try/Catch":

                                    if (CEE == null)
                                    {

                                        XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/TryCatch.xml", UriKind.Relative)).Stream);
                                        XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);

                                        //-

                                        CEE = Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, CCEE, XE);

                                        if (CCEE == null)
                                        {

                                            CEC.Insert(CEJ, CEE);
                                        }
                                        else
                                        {

                                            CCEE.Insert(CEJ, CEE);
                                        }

                                        //-

                                        CEC = null;
                                        CCEE = null;
                                        CEJ = null;
                                    }
                                    else
                                    {

                                        // Same update as the other description-only kinds.
                                        XE = CEE.Instruction;
                                        XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);

                                        //-

                                        CEE.Description = Graphical.GetInstructionDescription(ScopeContext, FunctionContext, XE);

                                    }

                                    //-

                                    CW.Close(this);

                                    break;

                                case "If":

                                    if (!(EECExpression.CheckExpression(false)))
                                    {

                                        NorsaViaMessageBox.ShowEditorValidationError("The expression is incomplete.");

                                        return;
                                    }
                                    else
                                    {

                                        if (CEE == null)
                                        {

                                            XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/If.xml", UriKind.Relative)).Stream);
                                            XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);
                                            // The condition goes inside the template's Condition
                                            // child, where the edit constructor looks for it.
                                            XE.Element("Condition").Add(Graphical.UnparseExpression(EECExpression.GetParameter(0)));

                                            CEE = Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, CCEE, XE);

                                            if (CCEE == null)
                                            {

                                                CEC.Insert(CEJ, CEE);
                                            }
                                            else
                                            {

                                                CCEE.Insert(CEJ, CEE);
                                            }

                                            //-

                                            CEC = null;
                                            CCEE = null;
                                            CEJ = null;
                                        }
                                        else
                                        {

                                            XE = CEE.Instruction;
                                            XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);
                                            // Only Condition's content is replaced. The rest of
                                            // the element, including any other children, is left
                                            // as it is.
                                            XE.Element("Condition").RemoveNodes();
                                            XE.Element("Condition").Add(Graphical.UnparseExpression(EECExpression.GetParameter(0)));

                                            //-

                                            CEE.Description = Graphical.GetInstructionDescription(ScopeContext, FunctionContext, XE);

                                        }

                                        //-

                                        CW.Close(this);
                                    }

                                    break;

                                case "Loop":

                                    if (!(EECExpression.CheckExpression(false)))
                                    {

                                        NorsaViaMessageBox.ShowEditorValidationError("The expression is incomplete.");

                                        return;
                                    }
                                    else
                                    {

                                        if (CEE == null)
                                        {

                                            XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Loop.xml", UriKind.Relative)).Stream);
                                            XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);
                                            XE.Element("Condition").Add(Graphical.UnparseExpression(EECExpression.GetParameter(0)));

                                            CEE = Graphical.ParseInstruction(ScopeContext, FunctionContext, CEC, CCEE, XE);

                                            if (CCEE == null)
                                            {

                                                CEC.Insert(CEJ, CEE);
                                            }
                                            else
                                            {

                                                CCEE.Insert(CEJ, CEE);
                                            }

                                            //-

                                            CEC = null;
                                            CCEE = null;
                                            CEJ = null;
                                        }
                                        else
                                        {

                                            XE = CEE.Instruction;
                                            XE.Attribute("Description").SetValue(((TextBox)PLDetalhes.GetProperty("Description")).Text);
                                            // Same in-place Condition replacement as If.
                                            XE.Element("Condition").RemoveNodes();
                                            XE.Element("Condition").Add(Graphical.UnparseExpression(EECExpression.GetParameter(0)));

                                            //-

                                            CEE.Description = Graphical.GetInstructionDescription(ScopeContext, FunctionContext, XE);

                                        }

                                        //-

                                        CW.Close(this);
                                    }

                                    break;

                                default:

                                    // A label outside the handled kinds throws rather than closing
                                    // without saving.
                                    throw(new ArgumentOutOfRangeException("'" + Instruction + "' is not a recognized instruction."));
                            }

                            break;

                        case "Edit":

                            // Edit opens the same Expression window as a double-click, for the
                            // item stored by EECExpression_OnExpressionSelected. The button is
                            // visible only after a selection.
                            EECExpression_OnExpressionDoubleClicked(CurrentExpressionItem);

                            break;

                        case "Remove":

                            if (ReadOnly)
                            {

                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();

                                return;
                            }

                            // The selected node is detached from its tree. Selection and buttons
                            // are then cleared because the item is no longer in the editor.
                            CurrentExpressionItem.Remove();

                            CurrentExpressionItem = null;

                            BEEdit.Visibility = Visibility.Collapsed;
                            BERemove.Visibility = Visibility.Collapsed;

                            break;

                        case "Cancel":

                            // OnCloseTopLevel is called explicitly before closing so an edited
                            // instruction gets its construction-time copy back. A new instruction
                            // was never inserted, so closing simply discards it.
                            OnCloseTopLevel();

                            CW.Close(this);

                            break;

                        default:

                            // Any other tag just shows its own text in a message box.
                            MessageBox.Show(B.Tag.ToString());

                            break;
                    }
                }
            }
        }

        private void Handle_LostMouseCapture(Object sender, MouseEventArgs e)
        {

            // Capture can end before a release arrives, for example when Handle_MouseUp calls
            // Mouse.Capture(null) or when capture is taken elsewhere. Clearing the flag and
            // highlight here means a later MouseUp is ignored.
            IsMouseCaptured = false;

            Border B = (Border)sender;

            B.ClearValue(Border.BackgroundProperty);
        }

        private void EECExpression_OnExpressionDoubleClicked(ExpressionEditorElement EEE)
        {

            // Opens a nested Expression window on this node. The title is extended with " / " as a
            // breadcrumb, and ReadOnly is passed on so the nested editor follows the same
            // restriction.
            CW.Open(new Expression(TBTitle.Text + " / ", ScopeContext, FunctionContext, EEE, ReadOnly));
        }

        private void EECExpression_OnExpressionSelected(ExpressionEditorElement EEE)
        {

            // Recording the node makes it the target of the Edit and Remove buttons shown below.
            CurrentExpressionItem = EEE;

            BEEdit.Visibility = Visibility.Visible;
            BERemove.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Double-clicking an empty join starts adding a node there. A Value join asks the main
        /// window for value expressions; any other type asks for logical ones. This window, the
        /// container and the join are passed along.
        /// </summary>
        private void EECExpression_OnJoinDoubleClicked(ContainerExpressionEditorElement CEEE, ExpressionEditorJoin EEJ, ExpressionEditorJoin.TypeEnum Type)
        {

            if (ReadOnly)
            {

                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
            }
            else
            {

                switch (Type)
                {
                    case ExpressionEditorJoin.TypeEnum.Value:

                        ADPW.AddValueExpression(this, CEEE, EEJ);

                        break;

                    default:

                        ADPW.AddLogicalExpression(this, CEEE, EEJ);

                        break;
                }
            }
        }

        /// <summary>
        /// Builds a node for the chosen expression name and places it at join EEJ of container
        /// CEEE. Ten logical names and six value names use resource templates parsed with the
        /// matching Graphical method; any other name goes to a separate Expression window.
        /// </summary>
        public void AddExpression(String Expression, ContainerExpressionEditorElement CEEE, ExpressionEditorJoin EEJ)
        {

            XElement XE;
            ExpressionEditorElement EEE;

            switch (Expression)
            {
                case "And":

                    // Each template holds the operator's element. Parsing uses EECExpression as
                    // the editor and CEEE as the parent, and Set attaches the new node to the
                    // join.
                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/And.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Or":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Or.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Different":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Different.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Divide":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Divide.xml", UriKind.Relative)).Stream);
                    // Divide, Multiply, Remainder, Subtract, Sum and Null are value expressions,
                    // so they go through ParseValueExpression; the comparisons and And, Or, True
                    // and False use the logical parser.
                    EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Multiply":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Multiply.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Remainder":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Remainder.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Subtract":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Subtract.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Sum":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Sum.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Equal":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Equal.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "False":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/False.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "True":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/True.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Greater":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Greater.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Greater Or Equal":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/GreaterOrEqual.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Less":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Less.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Less Or Equal":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/LessOrEqual.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseLogicalExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                case "Null":

                    XE = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Null.xml", UriKind.Relative)).Stream);
                    EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EECExpression, CEEE, XE);
                    CEEE.Set(EEJ, EEE);

                    break;

                default:

                    // Names without a fixed template open an Expression window that gets the name,
                    // the editor, the container and the join, so the node is built there.
                    CW.Open(new Expression(TBTitle.Text + " / ", ScopeContext, FunctionContext, Expression, EECExpression, CEEE, EEJ));

                    break;
            }
        }

        /// <summary>
        /// Reacts to property edits. For Set Variable, a new Scope reloads the variable list; for
        /// Call Function, a change of Scope or Function rebuilds the parameter area. Other kinds
        /// and properties are ignored.
        /// </summary>
        private void PLDetalhes_OnValueChanged(String PropertyName, Object PropertyValue)
        {

            List<StringPair> Parameters;
            ExpressionEditorWithParameters EEWP;
            switch (Instruction)
            {
                case "Set Variable":

                    switch (PropertyName)
                    {
                        case "Scope":

                            // The shown scope is denormalized before Discover.Variables, matching
                            // the stored form the edit constructor passes. The chosen variable has
                            // to be picked again from the new list.
                            PLDetalhes.ResetPropertyValueList("Variable", Discover.Variables(ScopeContext, FunctionContext, Denormalize.Scope(ScopeContext, (String)PropertyValue)));

                            break;
                    }

                    break;

                case "Call Function":

                    // Either change replaces the parameter expressions, so their selection and
                    // its Edit and Remove buttons go with them.
                    CurrentExpressionItem = null;
                    BEEdit.Visibility = Visibility.Collapsed;
                    BERemove.Visibility = Visibility.Collapsed;

                    switch (PropertyName)
                    {
                        case "Scope":

                            // A new scope means the previous function may no longer apply, so the
                            // area returns to the no-function state and the function list is
                            // reloaded.
                            TBNoFunction.Visibility = Visibility.Visible;

                            TBNoParameters.Visibility = Visibility.Collapsed;
                            EECExpression.Visibility = Visibility.Collapsed;

                            PLDetalhes.ResetPropertyValueList("Function", Discover.Functions(ScopeContext, Denormalize.Scope(ScopeContext, (String)PropertyValue)));

                            // Clearing the tree drops parameters entered for the previous
                            // function, so they cannot be saved under a different one.
                            EECExpression.Set(null);

                            break;

                        case "Function":

                            TBNoFunction.Visibility = Visibility.Collapsed;

                            //-

                            Parameters = Discover.FunctionParameters(ScopeContext, Denormalize.Scope(ScopeContext, (String)((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedValue), (String)PropertyValue);

                            // Example: picking a function with no parameters shows the notice and
                            // clears the tree; picking one with two parameters builds a new root
                            // with two empty slots. Earlier parameter expressions are discarded in
                            // both cases.
                            if (Parameters.Count == 0)
                            {

                                TBNoParameters.Visibility = Visibility.Visible;
                                EECExpression.Visibility = Visibility.Collapsed;

                                TBNoFunction.Visibility = Visibility.Collapsed;

                                EECExpression.Set(null);
                            }
                            else
                            {

                                EECExpression.Visibility = Visibility.Visible;

                                TBNoParameters.Visibility = Visibility.Collapsed;
                                TBNoFunction.Visibility = Visibility.Collapsed;

                                // The new parameter root has no instruction element and empty
                                // slots, like a brand-new call.
                                EEWP = new ExpressionEditorWithParameters(EECExpression, null, Parameters, null, ExpressionEditorJoin.TypeEnum.Value);
                                EEWP.Description = "Start";
                                EEWP.Starter = true;

                                EECExpression.Set(EEWP);
                            }

                            break;
                    }

                    break;
            }
        }
    }
}
