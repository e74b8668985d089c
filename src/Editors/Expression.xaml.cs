/*
 * Runs a dialog pane that creates or edits one node of a graphical expression diagram, where each
 * node is backed by an XElement. The first constructor is the insert path: it takes the node kind
 * as a display string and keeps the canvas, container and join where a new node will be attached.
 * The second constructor is the edit path: it reads the kind from the existing element's XML name.
 * Both constructors fill the property list PLDetalhes, or hide it for kinds without properties.
 * Clicks on the Border buttons go through manual mouse capture, and Confirm validates the inputs
 * before it builds a new element from an XML resource template or writes the values back into the
 * existing element's XML.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using NorsaVia.Utils;
using NorsaVia.BaseClasses;
using NorsaVia.UserControls;
using NorsaVia.Parsers;

namespace NorsaVia.Editors
{
    /// <summary>
    /// Editor de expressão.
    /// </summary>
    public partial class Expression : ChildWindowPane
    {
        /// <summary>
        /// Indica se o mouse foi pressionado.
        /// </summary>
        bool IsMouseCaptured;
        /// <summary>
        /// Escopo em que a expressão está está contida.
        /// </summary>
        string ScopeContext;
        /// <summary>
        /// Nome da função em que a expressão está contida (opcional).
        /// </summary>
        string FunctionContext;
        /// <summary>
        /// Atende ao tipo de expressão a ser editada.
        /// </summary>
        string Expr;
        /// <summary>
        /// Element being edited. It is null in insert mode until Confirm builds one, and every
        /// Confirm branch tests it to choose between creating a new element and updating this one.
        /// </summary>
        ExpressionEditorElement EEE;
        /// <summary>
        /// Canvas that is passed to Graphical.ParseValueExpression when a new element is built.
        /// Only the insert constructor sets it, and it is set back to null once the element has
        /// been attached.
        /// </summary>
        ExpressionEditorCanvas EEC;
        /// <summary>
        /// Container that the new element is attached to through CEEE.Set(EEJ, EEE). It is also
        /// passed to ParseValueExpression. Only the insert constructor sets it, and it is cleared
        /// after the attach.
        /// </summary>
        ContainerExpressionEditorElement CEEE;
        /// <summary>
        /// Join inside CEEE where the new element goes. Only the insert constructor sets it, and it
        /// is cleared together with EEC and CEEE.
        /// </summary>
        ExpressionEditorJoin EEJ;
        /// <summary>
        /// Indica se o diagrama deve ser apenas observado.
        /// </summary>
        bool ReadOnly;

        /// <summary>
        /// Inicializa o editor de expressões no modo "inserção".
        /// </summary>
        /// <param name="Expression">Tipo da expressão.</param>
        public Expression(string Title, string ScopeContext, string FunctionContext, string Expression, ExpressionEditorCanvas EEC, ContainerExpressionEditorElement CEEE, ExpressionEditorJoin EEJ)
        {
            // Must run before the switch, because every case writes to TBTitle, PLDetalhes or
            // TBNoInfo, and these controls come from the XAML.
            InitializeComponent();
            
            this.ScopeContext = ScopeContext;
            this.FunctionContext = FunctionContext;
            this.Expr = Expression;
            this.EEC = EEC;
            this.CEEE = CEEE;
            this.EEJ = EEJ;

            // Expression is the display name, with spaces, as in "Less Or Equal". Each case
            // appends a kind label to Title without adding a separator, so any spacing must
            // already be part of Title. The value stored in Expr later selects the Confirm branch
            // and the OnValueChanged handling.
            switch (Expression)
            {
                case "Get Variable":
                    TBTitle.Text = Title + "Get Variable  [Expression]";
                    // The scope choices depend on whether the expression sits inside a function.
                    // The flag is FunctionContext != "", so a null FunctionContext also passes
                    // true. The last argument, false, is the slot where the edit constructor
                    // passes ReadOnly.
                    PLDetalhes.AddProperty("Scope", "", Discover.VariableScopes(ScopeContext, FunctionContext != ""), false);
                    // The Variable list starts empty. PLDetalhes_OnValueChanged fills it once a
                    // Scope is picked, because the available variables depend on that scope.
                    PLDetalhes.AddProperty("Variable", "", new List<string>(), false);
                    break;

                case "Call Function":
                    TBTitle.Text = Title + "Call Function [Expression]";
                    // Function scopes depend only on ScopeContext, not on FunctionContext. The
                    // Function list starts empty and is filled when Scope changes.
                    PLDetalhes.AddProperty("Scope", "", Discover.FunctionScopes(ScopeContext), false);
                    PLDetalhes.AddProperty("Function", "", new List<string>(), false);
                    break;

                case "Constant":
                    TBTitle.Text = Title + "Constant [Expression]";
                    PLDetalhes.AddProperty("Type", "", Discover.ConstantTypes(), false);
                    // This overload has no value list, and Confirm reads this property back as a
                    // TextBox, so the value is free text.
                    PLDetalhes.AddProperty("Value", "", false);
                    break;

                case "Cast":
                    TBTitle.Text = Title + "Cast [Expression]";
                    // Cast offers only a target type, taken from Discover.Types rather than the
                    // narrower Discover.ConstantTypes used for Constant.
                    PLDetalhes.AddProperty("Type", "", Discover.Types(), false);
                    break;

                case "Null":
                    TBTitle.Text = Title + "Null [Expression]";
                    // Kinds without properties hide the property list and show TBNoInfo instead.
                    // On Confirm they fall to the default branch, which loads a template named
                    // after Expr.
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Continue":
                    TBTitle.Text = Title + "Continue [Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Break":
                    TBTitle.Text = Title + "Break [Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                // The arithmetic kinds follow the same no-property pattern as Null.
                case "Sum":
                    TBTitle.Text = Title + "Sum [Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Subtract":
                    TBTitle.Text = Title + "Subtract [Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Multiply":
                    TBTitle.Text = Title + "Multiply [Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Divide":
                    TBTitle.Text = Title + "Divide [Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Remainder":
                    TBTitle.Text = Title + "Remainder [Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Equal":
                    // The comparison and boolean kinds differ from the arithmetic ones only in
                    // their "[Logical Expression]" label.
                    TBTitle.Text = Title + "Equal [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Different":
                    TBTitle.Text = Title + "Different [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Less":
                    TBTitle.Text = Title + "Less [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Less Or Equal":
                    TBTitle.Text = Title + "Less Or Equal [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Greater":
                    TBTitle.Text = Title + "Greater [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Greater Or Equal":
                    TBTitle.Text = Title + "Greater Or Equal [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "And":
                    TBTitle.Text = Title + "And [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Or":
                    TBTitle.Text = Title + "Or [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "True":
                    TBTitle.Text = Title + "True [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "False":
                    TBTitle.Text = Title + "False [Logical Expression]";
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                default:
                    // A kind outside this list stops construction. The text is given to the
                    // single-string ArgumentOutOfRangeException constructor, which treats it as
                    // the parameter name.
                    throw new ArgumentOutOfRangeException("'" + Expression + "' is not a recognized expression.");
            }
        }
        
        /// <summary>
        /// Inicializa o editor de expressões no modo "alteração".
        /// </summary>
        /// <param name="EEE">Expressão a ser alterada.</param>
        /// <param name="ReadOnly">Indica se o diagrama deve ser apenas observado.</param>
        public Expression(string Title, string ScopeContext, string FunctionContext, ExpressionEditorElement EEE, bool ReadOnly)
        {
            // This is the edit path. Expr is derived here from the XML element name instead of
            // being passed in.
            InitializeComponent();

            // This local shadows the class name inside the constructor. It is the live XElement of
            // the element, so later writes on Confirm change the diagram's XML directly.
            XElement Expression = EEE.Expression;
            this.ScopeContext = ScopeContext;
            this.FunctionContext = FunctionContext;
            this.EEE = EEE;
            // Kept for the Confirm check and passed as the read-only flag to each editable
            // property below.
            this.ReadOnly = ReadOnly;

            // The XML names have no spaces, and each case maps its name to the display form in
            // Expr. For example, "LessOrEqual" becomes "Less Or Equal", so the same Confirm and
            // OnValueChanged branches serve both constructors.
            switch (Expression.Name.LocalName)
            {
                case "GetVariable":
                    TBTitle.Text = Title + "Get Variable  [Expression]";
                    Expr = "Get Variable";
                    // The element must carry Scope and Variable attributes. If one is missing,
                    // Attribute returns null and .Value throws. The stored scope is shown through
                    // Normalize.Scope, and Confirm turns it back with Denormalize.Scope. The
                    // Variable list itself is looked up with the raw stored scope.
                    PLDetalhes.AddProperty("Scope", Normalize.Scope(ScopeContext, Expression.Attribute("Scope").Value), Discover.VariableScopes(ScopeContext, FunctionContext != ""), ReadOnly);
                    PLDetalhes.AddProperty("Variable", Expression.Attribute("Variable").Value, Discover.Variables(ScopeContext, FunctionContext, Expression.Attribute("Scope").Value), ReadOnly);
                    break;

                case "CallFunction":
                    TBTitle.Text = Title + "Call Function [Expression]";
                    Expr = "Call Function";
                    // A function call cannot be changed here. Both properties are passed true as
                    // read-only whatever ReadOnly holds, and Confirm and Cancel are swapped for a
                    // single Close button.
                    PLDetalhes.AddProperty("Scope", Normalize.Scope(ScopeContext, Expression.Attribute("Scope").Value), Discover.FunctionScopes(ScopeContext), true);
                    // The Function list is looked up with the raw stored Scope attribute, the same
                    // way the Variable list is for Get Variable.
                    PLDetalhes.AddProperty("Function", Expression.Attribute("Function").Value, Discover.Functions(ScopeContext, Expression.Attribute("Scope").Value), true);
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    break;

                case "Constant":
                    TBTitle.Text = Title + "Constant [Expression]";
                    Expr = "Constant";
                    // Type and Value are both editable unless ReadOnly is set. Value again uses
                    // the text overload.
                    PLDetalhes.AddProperty("Type", Expression.Attribute("Type").Value, Discover.ConstantTypes(), ReadOnly);
                    PLDetalhes.AddProperty("Value", Expression.Attribute("Value").Value, ReadOnly);
                    break;

                case "Cast":
                    TBTitle.Text = Title + "Cast [Expression]";
                    Expr = "Cast";
                    PLDetalhes.AddProperty("Type", Expression.Attribute("Type").Value, Discover.Types(), ReadOnly);
                    break;

                // Kinds with nothing to edit show only Close, so in edit mode no Confirm path can
                // run for them.
                case "Null":
                    TBTitle.Text = Title + "Null [Expression]";
                    Expr = "Null";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Sum":
                    TBTitle.Text = Title + "Sum [Expression]";
                    Expr = "Sum";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Subtract":
                    TBTitle.Text = Title + "Subtract [Expression]";
                    Expr = "Subtract";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Multiply":
                    TBTitle.Text = Title + "Multiply [Expression]";
                    Expr = "Multiply";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Divide":
                    TBTitle.Text = Title + "Divide [Expression]";
                    Expr = "Divide";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Remainder":
                    TBTitle.Text = Title + "Remainder [Expression]";
                    Expr = "Remainder";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Equal":
                    TBTitle.Text = Title + "Equal [Logical Expression]";
                    Expr = "Equal";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Different":
                    TBTitle.Text = Title + "Different [Logical Expression]";
                    Expr = "Different";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Less":
                    TBTitle.Text = Title + "Less [Logical Expression]";
                    Expr = "Less";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "LessOrEqual":
                    TBTitle.Text = Title + "Less Or Equal [Logical Expression]";
                    Expr = "Less Or Equal";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Greater":
                    TBTitle.Text = Title + "Greater [Logical Expression]";
                    Expr = "Greater";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "GreaterOrEqual":
                    TBTitle.Text = Title + "Greater Or Equal [Logical Expression]";
                    Expr = "Greater Or Equal";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "And":
                    TBTitle.Text = Title + "And [Logical Expression]";
                    Expr = "And";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "Or":
                    TBTitle.Text = Title + "Or [Logical Expression]";
                    Expr = "Or";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "True":
                    TBTitle.Text = Title + "True [Logical Expression]";
                    Expr = "True";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                case "False":
                    TBTitle.Text = Title + "False [Logical Expression]";
                    Expr = "False";
                    BConfirm.Visibility = Visibility.Collapsed;
                    BCancel.Visibility = Visibility.Collapsed;
                    BClose.Visibility = Visibility.Visible;
                    PLDetalhes.Visibility = Visibility.Collapsed;
                    TBNoInfo.Visibility = Visibility.Visible;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("'" + Expression.Name.LocalName + "' is not a recognized expression.");
            }
        }

        /// <summary>
        /// Highlights the pressed button and captures the mouse, so the matching MouseUp reaches
        /// this Border even if the pointer is released outside it. The flag tells MouseUp that the
        /// press started here.
        /// </summary>
        private void Handle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border Sender = (Border)sender;
            Sender.Background = new SolidColorBrush(Color.FromRgb(188, 199, 216)); ;
            Mouse.Capture(sender as IInputElement);
            IsMouseCaptured = true;
        }

        /// <summary>
        /// Acts only when the press began on one of these Borders. A release that arrives without a
        /// prior MouseDown, or after capture was lost, is ignored.
        /// </summary>
        private void Handle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                // The flag is cleared before capture is released, so the click is handled only
                // once.
                IsMouseCaptured = false;
                Mouse.Capture(null);

                // Removes the local press color, so the Border falls back to its styled
                // background.
                Border Sender = (Border)sender; Sender.ClearValue(Border.BackgroundProperty);
                Point CapturedMousePoint = Mouse.GetPosition(Sender);

                // A click counts only if the release point lies inside the Border. For a 100×30
                // button, a release at (105, 10) fails X < 100 and does nothing, so dragging off
                // the button cancels the click.
                if (CapturedMousePoint.X >= 0 && CapturedMousePoint.Y >= 0 && CapturedMousePoint.X < Sender.ActualWidth && CapturedMousePoint.Y < Sender.ActualHeight)
                {
                    // The XAML Tag of each Border names its action. A Border without a Tag would
                    // make ToString throw here.
                    switch (Sender.Tag.ToString())
                    {
                        case "Confirm":
                            // Blocks any change in a read-only diagram and keeps the pane open. In
                            // insert mode ReadOnly keeps its default of false.
                            if (ReadOnly)
                            {
                                NorsaViaMessageBox.ShowFileIsReadOnlyAtThisTime();
                                return;
                            }
                            // Each kind with properties validates its own inputs. The kinds
                            // without properties go to the default branch.
                            switch (Expr) 
                            {
                                case "Get Variable":
                                    // SelectedIndex -1 means no choice was made. The return leaves
                                    // the pane open so the user can fix the field.
                                    if (((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedIndex == -1) 
                                    {
                                        NorsaViaMessageBox.ShowEditorValidationError("The 'Scope' property must be specified.");
                                        return;
                                    }

                                    if (((ComboBox)PLDetalhes.GetProperty("Variable")).SelectedIndex == -1) 
                                    {
                                        NorsaViaMessageBox.ShowEditorValidationError("The 'Variable' property must be specified.");
                                        return;
                                    }

                                    // Insert path: load a fresh template from the application
                                    // resources, fill in its attributes, parse it into a diagram
                                    // element, and attach it at the stored join. Scope is
                                    // converted back from its display form with Denormalize.Scope
                                    // before it is stored.
                                    if (EEE == null)
                                    {
                                        XElement X = XElement.Load(Application.GetResourceStream(new Uri("/Resources/GetVariable.xml", UriKind.Relative)).Stream);
                                        X.Attribute("Scope").SetValue(Denormalize.Scope(ScopeContext, (string)((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedValue));
                                        X.Attribute("Variable").SetValue((string)((ComboBox)PLDetalhes.GetProperty("Variable")).SelectedValue);
                                        EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EEC, CEEE, X);
                                        CEEE.Set(EEJ, EEE);
                                        // After the attach, the pane drops its references to the
                                        // canvas, container and join. EEE is now non-null, so any
                                        // further Confirm would take the update path.
                                        EEC = null;
                                        CEEE = null;
                                        EEJ = null;
                                    }
                                    else 
                                    {
                                        // Edit path: the existing XElement is changed in place,
                                        // and Description is then recomputed from it, so the
                                        // diagram shows the new text.
                                        XElement X = EEE.Expression;
                                        X.Attribute("Scope").SetValue(Denormalize.Scope(ScopeContext, (string)((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedValue));
                                        X.Attribute("Variable").SetValue((string)((ComboBox)PLDetalhes.GetProperty("Variable")).SelectedValue);
                                        EEE.Description = Graphical.GetExpressionDescription(ScopeContext, X);
                                    }
                                    
                                    CW.Close(this);
                                    break;

                                case "Call Function":
                                    if (((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedIndex == -1)
                                    {
                                        NorsaViaMessageBox.ShowEditorValidationError("The 'Scope' property must be specified.");
                                        return;
                                    }

                                    if (((ComboBox)PLDetalhes.GetProperty("Function")).SelectedIndex == -1)
                                    {
                                        NorsaViaMessageBox.ShowEditorValidationError("The 'Function' property must be specified.");
                                        return;
                                    }
 
                                    // There is no update branch for Call Function. In edit mode
                                    // its Confirm button is hidden, so only a newly inserted call
                                    // reaches this point.
                                    if (EEE == null)
                                    {
                                        XElement X = XElement.Load(Application.GetResourceStream(new Uri("/Resources/CallFunctionExpression.xml", UriKind.Relative)).Stream);
                                        X.Attribute("Scope").SetValue(Denormalize.Scope(ScopeContext, (string)((ComboBox)PLDetalhes.GetProperty("Scope")).SelectedValue));
                                        X.Attribute("Function").SetValue((string)((ComboBox)PLDetalhes.GetProperty("Function")).SelectedValue);
                                        EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EEC, CEEE, X);
                                        CEEE.Set(EEJ, EEE);
                                        EEC = null;
                                        CEEE = null;
                                        EEJ = null;
                                    }
                                    
                                    // In edit mode this closes without any change, because the
                                    // properties were built read-only.
                                    CW.Close(this);
                                    break;

                                case "Cast":
                                    // Cast has a single property, so this one check is its only
                                    // validation.
                                    if (((ComboBox)PLDetalhes.GetProperty("Type")).SelectedIndex == -1)
                                    {
                                        NorsaViaMessageBox.ShowEditorValidationError("The 'Type' property must be specified.");
                                        return;
                                    }
                                    
                                    if (EEE == null)
                                    {
                                        XElement X = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Cast.xml", UriKind.Relative)).Stream);
                                        // The type is stored exactly as selected, with no scope
                                        // conversion.
                                        X.Attribute("Type").SetValue((string)((ComboBox)PLDetalhes.GetProperty("Type")).SelectedValue);
                                        EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EEC, CEEE, X);
                                        CEEE.Set(EEJ, EEE);
                                        EEC = null;
                                        CEEE = null;
                                        EEJ = null;
                                    }
                                    else
                                    {
                                        // The Cast element's XML is updated in place and its
                                        // Description refreshed, the same way as for Get Variable.
                                        XElement X = EEE.Expression;
                                        X.Attribute("Type").SetValue((string)((ComboBox)PLDetalhes.GetProperty("Type")).SelectedValue); 
                                        EEE.Description = Graphical.GetExpressionDescription(ScopeContext, X);
                                    }

                                    CW.Close(this);
                                    break;

                                case "Constant":
                                    // Both checks must pass before anything is built or written,
                                    // so a rejected Confirm leaves the XML unchanged.
                                    if (((ComboBox)PLDetalhes.GetProperty("Type")).SelectedIndex == -1)
                                    {
                                        NorsaViaMessageBox.ShowEditorValidationError("The 'Type' property must be specified.");
                                        return;
                                    }

                                    // Only an empty string is rejected. Whitespace-only text
                                    // passes and is stored as given.
                                    if (((TextBox)PLDetalhes.GetProperty("Value")).Text == "")
                                    {
                                        NorsaViaMessageBox.ShowEditorValidationError("The 'Value' property must be specified.");
                                        return;
                                    }

                                    // Same create-or-update split as Get Variable, with the Value
                                    // text copied verbatim into the attribute.
                                    if (EEE == null)
                                    {
                                        XElement X = XElement.Load(Application.GetResourceStream(new Uri("/Resources/Constant.xml", UriKind.Relative)).Stream);
                                        X.Attribute("Type").SetValue(Denormalize.Scope(ScopeContext, (string)((ComboBox)PLDetalhes.GetProperty("Type")).SelectedValue));
                                        X.Attribute("Value").SetValue(((TextBox)PLDetalhes.GetProperty("Value")).Text);
                                        EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EEC, CEEE, X);
                                        CEEE.Set(EEJ, EEE);
                                        EEC = null;
                                        CEEE = null;
                                        EEJ = null;
                                    }
                                    else
                                    {
                                        XElement X = EEE.Expression;
                                        X.Attribute("Type").SetValue(Denormalize.Scope(ScopeContext, (string)((ComboBox)PLDetalhes.GetProperty("Type")).SelectedValue));
                                        X.Attribute("Value").SetValue(((TextBox)PLDetalhes.GetProperty("Value")).Text);
                                        EEE.Description = Graphical.GetExpressionDescription(ScopeContext, X);
                                    }

                                    CW.Close(this);
                                    break;

                                default:
                                    // An expression without properties is built from its template,
                                    // named as Expr without spaces, and attached at the join.
                                    EEE = Graphical.ParseValueExpression(ScopeContext, FunctionContext, EEC, CEEE, XElement.Load(Application.GetResourceStream(new Uri("/Resources/" + Expr.Replace(" ", "") + ".xml", UriKind.Relative)).Stream));
                                    CEEE.Set(EEJ, EEE);
                                    EEC = null;
                                    CEEE = null;
                                    EEJ = null;
                                    CW.Close(this);
                                    break;
                            }
                            break;

                        // Closes without writing. All XML changes happen only on Confirm, so an
                        // edited element stays as it was and in insert mode nothing is attached.
                        case "Cancel":
                        case "Close":
                            CW.Close(this);
                            break;

                        // A Tag that matches none of the actions shows its own text in a message
                        // box.
                        default:
                            MessageBox.Show(Sender.Tag.ToString());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// If capture is lost by any other route, this resets the flag and highlight, so a later
        /// MouseUp is not taken as a click.
        /// </summary>
        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            IsMouseCaptured = false;
            Border Sender = (Border)sender;
            Sender.ClearValue(Border.BackgroundProperty);
        }

        /// <summary>
        /// Keeps the dependent lists in step with the chosen Scope. Only Scope changes for Get
        /// Variable and Call Function have any effect here, and all other kinds and properties are
        /// ignored.
        /// </summary>
        private void PLDetalhes_OnValueChanged(string PropertyName, object PropertyValue)
        {
            switch (Expr)
            {
                case "Get Variable":
                    switch (PropertyName)
                    {
                        case "Scope":
                            // The Scope value arrives in its display form and is turned back with
                            // Denormalize.Scope before the lookup, matching how Confirm stores it.
                            PLDetalhes.ResetPropertyValueList("Variable", Discover.Variables(ScopeContext, FunctionContext, Denormalize.Scope(ScopeContext, (string)PropertyValue)));
                            break;
                    }
                    break;

                case "Call Function":
                    switch (PropertyName)
                    {
                        case "Scope":
                            // Same refresh for Call Function, except that the function lookup uses
                            // only ScopeContext and the picked scope.
                            PLDetalhes.ResetPropertyValueList("Function", Discover.Functions(ScopeContext, Denormalize.Scope(ScopeContext, (string)PropertyValue)));
                            break;
                    }
                    break;
            }
        }
    }
}
