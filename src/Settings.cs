/*
 * Builds a fixed-size modal settings dialog and holds static helpers that add, remove and test
 * this program's Explorer context menu entries under HKEY_CLASSES_ROOT. The constructor creates
 * every control, wires the three colour buttons and the Browse button to pickers, and stacks
 * labelled rows in a top-down flow panel. Most controls are public fields, so the chosen values
 * are read and set from outside the class. The colour pickers store their result in each button's
 * BackColor, and Browse stores its result in the read-only path box. ChangesRequireAdmin compares
 * the two context menu check boxes with what the registry currently holds.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace _3D_Picture_Viewer
{
    public class Settings : Form
    {
        /// <summary>
        /// Explorer context menu key for folders, under HKEY_CLASSES_ROOT
        /// </summary>
        private const string DirectoryContextMenuKey = @"Directory\shell\3DPictureViewer";

        /// <summary>
        /// Explorer context menu key for one picture type, under HKEY_CLASSES_ROOT
        /// </summary>
        private const string PictureContextMenuKey = @"SystemFileAssociations\{0}\shell\3DPictureViewer";

        /// <summary>
        /// Picture types that Load Pictures lists
        /// </summary>
        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".gif", ".bmp", ".png" };

        #region Controls
        public Button Ok_Button = new Button();
        public CheckBox PicturesContext = new CheckBox();
        public CheckBox FoldersContext = new CheckBox();
        public CheckBox HighResolutionThumbs = new CheckBox();
        public CheckBox CropThumbs = new CheckBox();
        public Button Color0 = new Button();
        public Button Color1 = new Button();
        public Button Color2 = new Button();
        public ComboBox BackStyle = new ComboBox();
        private TextBox ImagePath = new TextBox();
        #endregion

        public Settings(MainWindow owner)
        {
            Text = "Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // background controls
            BackStyle.DropDownStyle = ComboBoxStyle.DropDownList;
            // Item 0 is "Colours" and item 1 is "Image". No item is selected here.
            BackStyle.Items.AddRange(new object[] { "Colours", "Image" });
            foreach (Button vColor in new Button[] { Color0, Color1, Color2 })
            {
                vColor.Width = 40;
                // All three buttons share one handler, which finds the clicked button through
                // sender.
                vColor.Click += new EventHandler(Color_Click);
            }
            // Being read-only, the path changes only through Browse or the BackgroundImagePath
            // setter.
            ImagePath.ReadOnly = true;
            ImagePath.Width = 200;
            Button vBrowse = new Button();
            vBrowse.Text = "Browse...";
            vBrowse.Click += new EventHandler(Browse_Click);

            // thumbnail and context menu controls
            HighResolutionThumbs.Text = "High resolution thumbnails";
            CropThumbs.Text = "Crop thumbnails";
            FoldersContext.Text = "Add to the folders' context menu";
            PicturesContext.Text = "Add to the pictures' context menu";
            foreach (CheckBox vBox in new CheckBox[] { HighResolutionThumbs, CropThumbs, FoldersContext, PicturesContext })
                vBox.AutoSize = true;

            // dialog buttons
            Ok_Button.Text = "OK";
            // When the form is shown with ShowDialog, clicking a button that has a DialogResult
            // closes it with that result.
            Ok_Button.DialogResult = DialogResult.OK;
            Button vCancel = new Button();
            vCancel.Text = "Cancel";
            vCancel.DialogResult = DialogResult.Cancel;
            // Enter acts as OK and Esc acts as Cancel.
            AcceptButton = Ok_Button;
            CancelButton = vCancel;

            // lay the controls out in rows
            FlowLayoutPanel vLayout = new FlowLayoutPanel();
            vLayout.FlowDirection = FlowDirection.TopDown;
            vLayout.AutoSize = true;
            vLayout.Padding = new Padding(10);
            vLayout.Controls.Add(Row(new Label() { Text = "Background style", AutoSize = true }, BackStyle));
            vLayout.Controls.Add(Row(new Label() { Text = "Background colours", AutoSize = true }, Color0, Color1, Color2));
            vLayout.Controls.Add(Row(new Label() { Text = "Background image", AutoSize = true }, ImagePath, vBrowse));
            vLayout.Controls.AddRange(new Control[] { HighResolutionThumbs, CropThumbs, FoldersContext, PicturesContext });
            vLayout.Controls.Add(Row(Ok_Button, vCancel));
            Controls.Add(vLayout);

            // place the dialog over the main window
            StartPosition = FormStartPosition.Manual;
            // The owner is a WPF window, so its ActualWidth is used. For example, owner Left 100,
            // ActualWidth 800 and dialog Width 300 give 100 + 250 = 350, and the cast drops any
            // fraction.
            Left = (int)(owner.Left + (owner.ActualWidth - Width) / 2);
            Top = (int)(owner.Top + (owner.ActualHeight - Height) / 2);
        }

        /// <summary>
        /// Lays controls out side by side
        /// </summary>
        private static FlowLayoutPanel Row(params Control[] controls)
        {
            // AutoSize lets each row shrink to fit its controls, which flow left to right by
            // default.
            FlowLayoutPanel vRow = new FlowLayoutPanel();
            vRow.AutoSize = true;
            vRow.Controls.AddRange(controls);
            return vRow;
        }

        /// <summary>
        /// Path to the background image
        /// </summary>
        public string BackgroundImagePath
        {
            get { return ImagePath.Text; }
            set { ImagePath.Text = value; }
        }

        /// <summary>
        /// Determines if the context menu choices differ from the registry
        /// </summary>
        public bool ChangesRequireAdmin()
        {
            // Returns true when either check box disagrees with the registry. For example, Folders
            // checked while the directory key is absent gives true. Writing under
            // HKEY_CLASSES_ROOT generally needs administrator rights.
            return FoldersContext.Checked != DirectoryContextMenuKeyExists() ||
                PicturesContext.Checked != PictureContextMenuKeyExists();
        }

        private void Color_Click(object sender, EventArgs e)
        {
            Button vColor = (Button)sender;

            // let the user pick the colour
            using (ColorDialog vDialog = new ColorDialog())
            {
                // The dialog opens on the button's current colour. Cancelling leaves the colour
                // unchanged.
                vDialog.Color = vColor.BackColor;
                if (vDialog.ShowDialog(this) == DialogResult.OK)
                    vColor.BackColor = vDialog.Color;
            }
        }

        private void Browse_Click(object sender, EventArgs e)
        {
            // let the user pick the background image
            using (System.Windows.Forms.OpenFileDialog vDialog = new System.Windows.Forms.OpenFileDialog())
            {
                // The filter has two entries, picture types and all files. The first one is
                // selected by default.
                vDialog.Filter = "Image Files(*.jpg; *.jpeg; *.gif; *.bmp; *.png)|*.jpg; *.jpeg; *.gif; *.bmp; *.png| All Files (*.*)|*.*";
                if (vDialog.ShowDialog(this) == DialogResult.OK)
                    BackgroundImagePath = vDialog.FileName;
            }
        }

        #region Explorer Context Menus
        public static void CreateDirectoryContextMenu()
        {
            CreateContextMenu(DirectoryContextMenuKey);
        }

        public static void RemoveDirectoryContextMenu()
        {
            // Passing false means no exception is thrown when the key is already gone.
            Registry.ClassesRoot.DeleteSubKeyTree(DirectoryContextMenuKey, false);
        }

        public static bool DirectoryContextMenuKeyExists()
        {
            return ContextMenuKeyExists(DirectoryContextMenuKey);
        }

        public static void CreatePictureContextMenu()
        {
            foreach (string vExtension in PictureExtensions)
                CreateContextMenu(string.Format(PictureContextMenuKey, vExtension));
        }

        public static void RemovePictureContextMenu()
        {
            foreach (string vExtension in PictureExtensions)
                Registry.ClassesRoot.DeleteSubKeyTree(string.Format(PictureContextMenuKey, vExtension), false);
        }

        public static bool PictureContextMenuKeyExists()
        {
            // Returns true only when all five types have the entry. One missing type gives false,
            // so a partial install counts as absent.
            foreach (string vExtension in PictureExtensions)
                if (!ContextMenuKeyExists(string.Format(PictureContextMenuKey, vExtension)))
                    return false;
            return true;
        }

        private static void CreateContextMenu(string keyPath)
        {
            // menu text, and the command that starts this program with the clicked item
            using (RegistryKey vKey = Registry.ClassesRoot.CreateSubKey(keyPath))
            using (RegistryKey vCommand = vKey.CreateSubKey("command"))
            {
                // An empty value name sets the key's default value, which Explorer shows as the
                // menu text.
                vKey.SetValue("", "View in 3D Picture Viewer");
                // Explorer replaces %1 with the clicked item's path. The quotes keep paths with
                // spaces as single arguments.
                vCommand.SetValue("", "\"" + typeof(Settings).Assembly.Location + "\" \"%1\"");
            }
        }

        private static bool ContextMenuKeyExists(string keyPath)
        {
            // OpenSubKey returns null for a missing key. Only the command subkey is tested, so a
            // menu key without a command counts as absent.
            using (RegistryKey vCommand = Registry.ClassesRoot.OpenSubKey(keyPath + @"\command"))
                return vCommand != null;
        }
        #endregion
    }
}
