/*
 * Builds the main window from a project folder. The folder comes from the command line, and
 * Configuration.xml beside the program and the project file in the folder are loaded or created.
 * Every valid element file becomes a tree item under Libraries, Behaviors, Externals or Natives,
 * and builds come from the project file. Double-clicks and context menus open panes through
 * OpenOrActivate, which keeps one pane per ID. Generating validates every element file against
 * facts gathered from all of them before any build is written. Renaming first checks that no pane
 * holds a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using NorsaVia.BaseClasses;
using NorsaVia.Editors;
using NorsaVia.UserControls;
using NorsaVia.Utils;

namespace NorsaVia
{
    /// <summary>
    /// The main window: the project's tree, the panes and the validation messages.
    /// </summary>
    public partial class NorsaViaWindow : Window
    {
        /// <summary>
        /// The project folder: the first argument, or the current folder without one.
        /// </summary>
        public static string InputFolder;

        /// <summary>
        /// Loaded from Configuration.xml next to the program, or a default with CodeView set to
        /// Graphical. It is public and static, so it can be read without a window reference; only
        /// PersistConfiguration writes it back.
        /// </summary>
        public static XElement ConfigXML;

        private static readonly string ConfigFile = Path.Combine(AppContext.BaseDirectory, "Configuration.xml");

        /// <summary>
        /// InputFolder + "\\NorsaVia.project"; PersistProject writes here.
        /// </summary>
        private string ProjectFile;

        private XElement ProjectXML;

        /// <summary>
        /// The five group items, created once in the constructor. SelectedItem is the last item
        /// clicked and can be a group.
        /// </summary>
        private TreeItem TILibraries, TIBehaviors, TIExternals, TINatives, TIBuilds, SelectedItem;

        /// <summary>
        /// A logical expression can stand where a value is asked for, so the value menu lists these
        /// after ValueExpressions; a logical slot gets only these.
        /// </summary>
        private static readonly string[] LogicalExpressions = { "And", "Or", "Equal", "Different", "Greater", "Greater Or Equal", "Less", "Less Or Equal", "True", "False" };

        private static readonly string[] ValueExpressions = { "Get Variable", "Constant", "Cast", "Call Function", "Sum", "Subtract", "Multiply", "Divide", "Remainder", "Null" };

        public NorsaViaWindow()
        {
            InitializeComponent();

            string[] Args = Environment.GetCommandLineArgs();
            // GetFullPath makes a relative argument absolute and the trim drops a trailing
            // separator, e.g. "proj\" run from D:\Work gives D:\Work\proj. Appending "\\" + name +
            // ".xml" then gives a single separator.
            InputFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Args.Length > 1 ? Args[1] : Environment.CurrentDirectory));
            Title = "NorsaVia - " + InputFolder;

            ConfigXML = File.Exists(ConfigFile) ? XElement.Load(ConfigFile) : new XElement("Configuration", new XAttribute("CodeView", "Graphical"));

            // A project file that fails its schema is reported and not loaded; it is only
            // overwritten when a build is added or saved.
            ProjectFile = InputFolder + "\\NorsaVia.project";
            // A missing project file is written at once as an empty Project. ValidateProjectFile
            // returning 0 means valid; any other result takes the error branch.
            if (!File.Exists(ProjectFile))
            {
                ProjectXML = new XElement("Project");
                PersistProject();
            }
            else if (FileBroker.ValidateProjectFile(ProjectFile) == 0)
                ProjectXML = XElement.Load(ProjectFile);
            else
            {
                MessageBox.Show("The project file " + ProjectFile + " is not valid and was not loaded.", "NorsaVia", MessageBoxButton.OK, MessageBoxImage.Error);
                ProjectXML = new XElement("Project");
            }

            // Group items have null StringData and ObjectData, which is how the double-click and
            // rename handlers pass over them.
            Tree.AddChild(TILibraries = new TreeItem("Libraries", null, null));
            Tree.AddChild(TIBehaviors = new TreeItem("Behaviors", null, null));
            Tree.AddChild(TIExternals = new TreeItem("Externals", null, null));
            Tree.AddChild(TINatives = new TreeItem("Natives", null, null));
            Tree.AddChild(TIBuilds = new TreeItem("Builds", null, null));

            // Files are added in name order. The root element's name picks the group, and
            // AddTreeItem puts any root other than Library, Behavior or External under Natives.
            foreach (KeyValuePair<string, XElement> Element in ElementFiles().OrderBy(E => E.Key))
                AddTreeItem(Element.Value.Name.LocalName, Element.Key);
            // Each direct child of the project is a build with an ID; its tree item holds the
            // element itself rather than a path.
            foreach (XElement Build in ProjectXML.Elements())
                TIBuilds.AddChild(new TreeItem(Build.Attribute("ID").Value, "Build", Build));
        }

        /// <summary>
        /// The files of InputFolder that FileBroker.Validate accepts, by name, with their root.
        /// </summary>
        private Dictionary<string, XElement> ElementFiles()
        {
            Dictionary<string, XElement> Elements = new Dictionary<string, XElement>();
            // Files that fail FileBroker.Validate are left out silently, so they appear in neither
            // the tree, generation nor rename.
            foreach (string FilePath in Directory.GetFiles(InputFolder, "*.xml"))
            {
                // Keys are file names without extension, so a file is later addressed as
                // InputFolder + "\\" + key + ".xml".
                string Name = Path.GetFileNameWithoutExtension(FilePath);
                if (FileBroker.Validate(InputFolder + "\\" + Name + ".xml") == 0)
                    Elements.Add(Name, FileBroker.PeekFile(InputFolder + "\\" + Name + ".xml"));
            }
            return Elements;
        }

        /// <summary>
        /// Adds the tree item of an element file under the group of its kind; ObjectData is the
        /// file's path and StringData its kind.
        /// </summary>
        private TreeItem AddTreeItem(string Kind, string Name)
        {
            // The path built here is what the editors receive and what OpenOrActivate uses as
            // their pane ID.
            TreeItem TI = new TreeItem(Name, Kind, InputFolder + "\\" + Name + ".xml");
            switch (Kind)
            {
                case "Library": TILibraries.AddChild(TI); break;
                case "Behavior": TIBehaviors.AddChild(TI); break;
                case "External": TIExternals.AddChild(TI); break;
                default: TINatives.AddChild(TI); break;
            }
            return TI;
        }

        public TreeItem AddLibrary(string Name) => AddTreeItem("Library", Name);

        public TreeItem AddBehavior(string Name) => AddTreeItem("Behavior", Name);

        public TreeItem AddExternal(string Name) => AddTreeItem("External", Name);

        public void AddBuild(XElement Build)
        {
            // Only in memory; the project file changes when PersistProject is called.
            ProjectXML.Add(Build);
            TIBuilds.AddChild(new TreeItem(Build.Attribute("ID").Value, "Build", Build));
        }

        public void PersistProject()
        {
            ProjectXML.Save(ProjectFile);
        }

        public void PersistConfiguration()
        {
            ConfigXML.Save(ConfigFile);
        }

        /// <summary>
        /// Brings the pane with this ID to the top, or adds the one that Pane makes.
        /// </summary>
        private void OpenOrActivate(string ID, Func<ChildWindowPane> Pane)
        {
            // Pane is a factory, so a constructor runs only when no pane with this ID is open.
            // Behavior's constructor requests its file, so building a second one would find the
            // file held.
            if (!CWC.Activate(ID))
                CWC.Add(ID, Pane());
        }

        /// <summary>
        /// Element panes are keyed by file path, so each file has at most one pane.
        /// </summary>
        public void OpenOrActivateLibrary(string File, TreeItem TI) => OpenOrActivate(File, () => new Library(this, TI));

        public void OpenOrActivateBehavior(string File, TreeItem TI) => OpenOrActivate(File, () => new Behavior(this, TI));

        public void OpenOrActivateExternal(string File, TreeItem TI) => OpenOrActivate(File, () => new External(TI));

        private void Tree_OnChildSelected(TreeItem TI)
        {
            SelectedItem = TI;
        }

        private void Tree_OnChildDoubleClicked(TreeItem TI)
        {
            switch (TI.StringData)
            {
                case "Library": OpenOrActivateLibrary((string)TI.ObjectData, TI); break;
                case "Behavior": OpenOrActivateBehavior((string)TI.ObjectData, TI); break;
                case "External": OpenOrActivateExternal((string)TI.ObjectData, TI); break;
                case "Native": OpenOrActivate((string)TI.ObjectData, () => new Native(TI)); break;
                // Builds are keyed by "Build:" plus caption, apart from file paths. Group items
                // match no case and do nothing.
                case "Build": OpenOrActivate("Build:" + TI.Caption, () => new Build(this, TI)); break;
            }
        }

        /// <summary>
        /// A right click on a group offers its New pane; Natives have none.
        /// </summary>
        private void Tree_OnOpenContextMenu(TreeItem TI)
        {
            // Each menu has one entry, so the picked name is ignored. Fixed IDs such as
            // "NewLibrary" keep at most one New pane of each kind.
            if (TI == TILibraries) Pick(new[] { "New Library..." }, Name => OpenOrActivate("NewLibrary", () => new NewLibrary(this)));
            else if (TI == TIBehaviors) Pick(new[] { "New Behavior..." }, Name => OpenOrActivate("NewBehavior", () => new NewBehavior(this)));
            else if (TI == TIExternals) Pick(new[] { "New External..." }, Name => OpenOrActivate("NewExternal", () => new NewExternal(this)));
            else if (TI == TIBuilds) Pick(new[] { "New Build..." }, Name => OpenOrActivate("NewBuild", () => new NewBuild(this)));
        }

        /// <summary>
        /// Shows the names as a menu at the mouse and calls Picked with the one chosen.
        /// </summary>
        private void Pick(IEnumerable<string> Names, Action<string> Picked)
        {
            ContextMenu CM = new ContextMenu();
            foreach (string Name in Names)
            {
                MenuItem MI = new MenuItem() { Header = Name };
                // The foreach variable is fresh on each iteration, so each item's handler passes
                // its own name.
                MI.Click += (object sender, RoutedEventArgs e) => Picked(Name);
                CM.Items.Add(MI);
            }
            CM.IsOpen = true;
        }

        public void AddInstruction(ICodeChildWindowPane CCWP, ContainerCodeEditorElement CCEE, CodeEditorJoin CEJ)
        {
            // The chosen instruction goes back to the code pane together with the container and
            // join it was asked for.
            Pick(new[] { "Set Variable", "Call Function", "If", "Loop", "Next Step Loop", "Exit Loop", "Try/Catch", "Exit Function" }, Name => CCWP.AddInstruction(Name, CCEE, CEJ));
        }

        public void AddValueExpression(FunctionCodeInstruction FCI, ContainerExpressionEditorElement CEEE, ExpressionEditorJoin EEJ)
        {
            Pick(ValueExpressions.Concat(LogicalExpressions), Name => FCI.AddExpression(Name, CEEE, EEJ));
        }

        public void AddLogicalExpression(FunctionCodeInstruction FCI, ContainerExpressionEditorElement CEEE, ExpressionEditorJoin EEJ)
        {
            Pick(LogicalExpressions, Name => FCI.AddExpression(Name, CEEE, EEJ));
        }

        private void CWC_OnConfigure()
        {
            OpenOrActivate("Configuration", () => new Configuration(this));
        }

        /// <summary>
        /// Validates every element file; only a project without messages is written, each build
        /// into its own folder.
        /// </summary>
        private void CWC_OnGenerateBuilds()
        {
            // Gathering runs over all files before any validation, so a file can be checked
            // against types, variables and functions declared in any other file.
            Dictionary<string, XElement> Elements = ElementFiles();
            Dictionary<string, ElementType> ElementsType = new Dictionary<string, ElementType>();
            Dictionary<string, VariableInfo> VariablesInfo = new Dictionary<string, VariableInfo>();
            Dictionary<string, FunctionInfo> FunctionsInfo = new Dictionary<string, FunctionInfo>();
            foreach (KeyValuePair<string, XElement> Element in Elements)
                Generate.Gather(Element.Key, Element.Value, ElementsType, VariablesInfo, FunctionsInfo);

            // Old messages are cleared first, so HasItems reflects only this run.
            OCLValidationErrors.RemoveAllItems();
            foreach (KeyValuePair<string, XElement> Element in Elements)
                switch (Element.Value.Name.LocalName)
                {
                    case "Library": Validate.Library(OCLValidationErrors, ElementsType, VariablesInfo, FunctionsInfo, Element.Key, Element.Value); break;
                    case "Behavior": Validate.Behavior(OCLValidationErrors, ElementsType, VariablesInfo, FunctionsInfo, Element.Key, Element.Value); break;
                    case "External": Validate.External(OCLValidationErrors, ElementsType, VariablesInfo, FunctionsInfo, Element.Key, Element.Value); break;
                    // Roots other than the three named kinds are validated as Native, matching how
                    // the tree groups them.
                    default: Validate.Native(OCLValidationErrors, ElementsType, VariablesInfo, FunctionsInfo, Element.Key, Element.Value); break;
                }
            if (OCLValidationErrors.HasItems)
                return;

            // Builds come from the in-memory project, so a build added but not yet persisted is
            // generated too.
            foreach (XElement Build in ProjectXML.Elements())
                Generate.Build(Build, Elements, ElementsType, VariablesInfo);
        }

        /// <summary>
        /// Asks a new name for the Library, Behavior, External or Native selected in the tree.
        /// </summary>
        private void CWC_OnRenameObject()
        {
            TreeItem TI = SelectedItem;
            // Groups have null StringData and builds are excluded, so only element files can be
            // renamed; with no selection nothing happens.
            if (TI != null && TI.StringData != null && TI.StringData != "Build")
                OpenOrActivate("RenameObject", () => new RenameObject(this, TI));
        }

        /// <summary>
        /// Renames the object's file and the references to it in the folder, unless a pane holds
        /// one of the files: its edits would be lost.
        /// </summary>
        public void RenameObject(TreeItem TI, string Name)
        {
            // Each request is released at once, because the loop only tests that every file can be
            // taken. If one cannot, the method returns before anything is renamed.
            foreach (string File in ElementFiles().Keys)
            {
                FileBroker.Request R = FileBroker.RequestFile(InputFolder + "\\" + File + ".xml");
                if (R == null)
                {
                    NorsaViaMessageBox.ShowRequestedFileOpenedExclusively();
                    return;
                }
                R.ReleaseFile();
            }
            // Caption and path are updated after the rename, so a later double-click opens the
            // renamed file.
            Rename.Element(InputFolder, TI.StringData, TI.Caption, Name);
            TI.Caption = Name;
            TI.ObjectData = InputFolder + "\\" + Name + ".xml";
        }
    }
}
