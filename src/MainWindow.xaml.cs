using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Security;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;
using System.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using _3D_Picture_Viewer.Properties;
using System.Runtime.InteropServices;
using Application = System.Windows.Application;

namespace _3D_Picture_Viewer
{
    public partial class MainWindow : Window
    {
        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(System.IntPtr hProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

        /// <summary>
        /// This is used both as the slide duration in seconds and as the per-tick speed loss while
        /// coasting.
        /// </summary>
        private const double Acceleration = 0.2;
        private const double DistancePerImage = 25;
        private const double SlideoutHeight = 3;
        /// <summary>
        /// This is a separate settings instance. Changes reach disk only through its Save call in
        /// SettingsMenuItem_Click.
        /// </summary>
        private static _3D_Picture_Viewer.Properties.Settings mySettings = new Properties.Settings();

        #region Variables

        /// <summary>
        /// Contains all the pictures that had been loaded so far
        /// </summary>
        private List<_3DPicture> Pictures = new List<_3DPicture>();

        /// <summary>
        /// Animation time in seconds for loading the image
        /// </summary>
        private System.TimeSpan ImageLoadAnimationTime =
            System.TimeSpan.FromSeconds(0.25);

        #region Geometry stuff

        /// <summary>
        /// Start point in Z axis for the camera (where it first was)
        /// </summary>
        private Point3D CameraStartPoint;

        /// <summary>
        /// Width of each 3D image card
        /// </summary>
        private double PictureWidth = 10;

        /// <summary>
        /// Height for each picture card
        /// </summary>
        private double PictureHeight = 7;
        #endregion

        /// <summary>
        /// Our currently highlighted object index in the preview
        /// </summary>
        private int CurrentIndex;

        /// <summary>
        /// Thumbnail width
        /// </summary>
        private int ThumbnailWidth = 200;

        /// <summary>
        /// Determines if we are loading an image during current moment
        /// </summary>
        private bool LoadingImages = false;

        /// <summary>
        /// We use this list to load a set of pictures one-by-one
        /// </summary>
        private List<string> FilesLeft = new List<string>();

        #region Mouse variables

        /// <summary>
        /// Shortcut to the mouse's position
        /// </summary>
        private Point CurrentMousePos = new Point(0, 0);

        /// <summary>
        /// Last Mouse's position after last move
        /// </summary>
        private Point LastMousePos = new Point(0, 0);

        /// <summary>
        /// Determines if left mouse button is currently down
        /// </summary>
        private bool LeftMouseDown = false;
        #endregion

        #region Thread for moving camera accelerated

        /// <summary>
        /// Synchronization context so the thread could be allowed to access UI
        /// </summary>
        private SynchronizationContext Context =
            SynchronizationContext.Current;

        /// <summary>
        /// Boolean that allows the accelerated camera motion to go on
        /// </summary>
        private bool AllowAcceleration = false;
        #endregion

        #region Preview mode switches

        /// <summary>
        /// Determines if image controls are clickable and actually should react on the mouse
        /// </summary>
        private bool ControlsEnabled = false;
        #endregion

        /// <summary>
        /// Stores each model's index into Pictures on the model itself, so mouse handlers can map a
        /// hit model back to its _3DPicture.
        /// </summary>
        DependencyProperty ModelIndexProp = DependencyProperty.Register
        (
            "Index", 
            typeof(int), 
            typeof(System.Windows.Media.Media3D.ModelUIElement3D)
        );

        /// <summary>
        /// Background colour animation, kept in the window's resources
        /// </summary>
        private Storyboard BackgroundAnimation
        {
            // FindResource throws if the window has no resource with this key.
            get { return (Storyboard)FindResource("BackgroundAnimation"); }
        }
        #endregion

        public MainWindow()
        {
            InitializeComponent();
        }

        #region Main Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // hide the progress bar
                CurrentProgress.Opacity = 0;

                // hide the picture name panel
                ImageName.Opacity = 0;

                // store starting point of the camera
                CameraStartPoint = ViewPortCamera.Position;

                // load settings 
                LoadSettings();

                // Proccess arguments
                ProcessArguments(Environment.GetCommandLineArgs()); 
            }
            catch (Exception vException)
            {
                MessageBox.Show(
                    "An error had occured while loading 3D Picture Viewer" + Environment.NewLine +
                    vException.Message,
                    "Error while loading 3D Picture Viewer",
                    MessageBoxButton.OK);
            }
        }

        public void ProcessArguments(string[] args)
        {
            try
            {
                // GetCommandLineArgs includes the executable's own path, which the .exe check
                // skips. Flags must match exactly. A path that does not exist makes
                // File.GetAttributes throw, which abandons the remaining arguments and skips
                // loading.
                foreach (string vArg in args)
                {
                    if (vArg == "-createfoldercontext")
                        Settings.CreateDirectoryContextMenu();
                    else if (vArg == "-removefoldercontext")
                        Settings.RemoveDirectoryContextMenu();
                    else if (vArg == "-createpicturecontext")
                        Settings.CreatePictureContextMenu();
                    else if (vArg == "-removepicturecontext")
                        Settings.RemovePictureContextMenu();
                    else if (Path.GetExtension(vArg) != ".exe")
                        AddToPendingImages(vArg);
                }

                // if we have pending files, start loading them
                if (FilesLeft.Count > 0 && !LoadingImages)
                    LoadNextPendingFile();
            }
            catch (Exception vException)
            {
                MessageBox.Show("An error had occured while trying to process the supplied arugments: " + Environment.NewLine + vException.Message,
                    "Argument process error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // stop threads
            AllowAcceleration = false;
        }

        private void LanvitroLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.vendor.example");
        }

        #endregion

        #region Background Settings
        /// <summary>
        /// Sets the 3 background colors
        /// </summary>
        /// <param name="c0">First Color</param>
        /// <param name="c1">Second Color</param>
        /// <param name="c2">Third Color</param>
        public void SetBackgroundColors(Color c0, Color c1, Color c2)
        {
            // stop the background animation from running
            BackgroundAnimation.Stop();

            // create new color objects and stops
            GradientStop color0 = new GradientStop(c0, 1);
            // In a radial brush, offset 0 is the centre. Colour 1 fills the centre, colour 2 sits
            // at 30% of the radius and colour 0 at the edge. The offsets, not the order of the Add
            // calls, decide the layout.
            GradientStop color1 = new GradientStop(c1, 0);
            GradientStop color2 = new GradientStop(c2, 0.3);

            // replace second color stop with new one
            UnregisterName("SecondColor");
            // Points the name SecondColor at the new 0.3 stop. UnregisterName throws if the name
            // is not already registered.
            RegisterName("SecondColor", color2);

            // create new color collection
            GradientStopCollection myGradientStopCollection = new GradientStopCollection();

            // add gradient stops in order
            myGradientStopCollection.Add(color0);
            myGradientStopCollection.Add(color1);
            myGradientStopCollection.Add(color2);

            // create and set new brush
            RadialGradientBrush myBrush = new RadialGradientBrush(myGradientStopCollection);
            this.MainGrid.Background = myBrush;

            // begin background animation
            BackgroundAnimation.Begin();
        }

        /// <summary>
        /// Sets background image
        /// </summary>
        /// <param name="imagePath">Path to the backgorund image</param>
        public void SetBackgroundImage(string imagePath)
        {
            // stop background animation
            BackgroundAnimation.Stop();

            // create image brush and stretch settings
            ImageBrush myBrush = new ImageBrush(new BitmapImage(new Uri(imagePath)));
            myBrush.Stretch = Stretch.UniformToFill;

            // set brush
            this.MainGrid.Background = myBrush;
        }
        #endregion

        public void LoadSettings()
        {
            // higher resolution settings
            if (mySettings.HighResolutionThumbs)
                ThumbnailWidth = 370;
            else
                ThumbnailWidth = 200;

            // background image style settgins
            if (mySettings.BackStyle == 1)
            {
                try
                {
                    // The image is built only to check that the saved path still loads. On failure
                    // the style falls back to colours for this session. The fallback is not saved
                    // here.
                    new BitmapImage(new Uri(mySettings.BackgroundImage));
                }
                catch
                {
                    mySettings.BackStyle = 0;
                }
            }

            // This is tested after the fallback above, so a broken image path ends up showing
            // colours.
            if (mySettings.BackStyle == 0)
            {
                // we load standard colors if background style is colours
                SetBackgroundColors(
                    Functions.ConvertDrawColorToMedia(mySettings.Color0),
                    Functions.ConvertDrawColorToMedia(mySettings.Color1),
                    Functions.ConvertDrawColorToMedia(mySettings.Color2));
            }
            else
            {
                // we set background image if background style is image
                SetBackgroundImage(
                    mySettings.BackgroundImage);
            }
        }

        private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // create new settings dialog
            Settings vDialog = new Settings(this);

            // add shield to the button in dialog
            if (!VistaSecurity.IsAdmin())
                VistaSecurity.AddShieldToButton(vDialog.Ok_Button);

            // load current values for picture and folder context
            vDialog.PicturesContext.Checked = Settings.PictureContextMenuKeyExists();
            vDialog.FoldersContext.Checked = Settings.DirectoryContextMenuKeyExists();

            // thumbnail settings
            vDialog.HighResolutionThumbs.Checked = mySettings.HighResolutionThumbs;
            vDialog.CropThumbs.Checked = mySettings.CropThumbnails;

            // load colors
            vDialog.Color0.BackColor = mySettings.Color0;
            vDialog.Color1.BackColor = mySettings.Color1;
            vDialog.Color2.BackColor = mySettings.Color2;

            // load background image
            vDialog.BackgroundImagePath = mySettings.BackgroundImage;
            // Index 0 is colours and 1 is an image, matching the BackStyle checks in LoadSettings.
            vDialog.BackStyle.SelectedIndex = mySettings.BackStyle;

            // show our dialog and get result
            if (vDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // assign new values to settings
                mySettings.Color0 = vDialog.Color0.BackColor;
                mySettings.Color1 = vDialog.Color1.BackColor;
                mySettings.Color2 = vDialog.Color2.BackColor;
                mySettings.BackgroundImage = vDialog.BackgroundImagePath;
                mySettings.BackStyle = vDialog.BackStyle.SelectedIndex;
                mySettings.CropThumbnails = vDialog.CropThumbs.Checked;
                mySettings.HighResolutionThumbs = vDialog.HighResolutionThumbs.Checked;

                // save settings 
                mySettings.Save();

                // if we have to restart
                if(vDialog.ChangesRequireAdmin() && !VistaSecurity.IsAdmin())
                {
                    // and there is something to change
                        // ask for admin priviliegs shutdown
                        if (MessageBox.Show(
                            "To accept some of the changes, application must gain admin priviliegs, click ok to restart appliction with admin priviliegs",
                            "Admin priviliegs", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                        {
                            // prepare string
                            string args = 
                                vDialog.FoldersContext.Checked ? "-createfoldercontext " :
                                "-removefoldercontext "
                                ;
                            // This builds, for example, "-createfoldercontext
                            // -removepicturecontext". These are the same flags ProcessArguments
                            // handles in the restarted instance.
                            args +=
                                vDialog.PicturesContext.Checked ? "-createpicturecontext" :
                                "-removepicturecontext"
                                ;

                            // restart with admin rights
                            VistaSecurity.RestartElevated(args);
                        }
                }else
                    if (vDialog.ChangesRequireAdmin())
                    {
                        // This branch runs only when already elevated, so registry changes are
                        // applied directly.
                        try
                        {
                            // we are running as admin, do it
                            // folder context
                            if (vDialog.FoldersContext.Checked)
                                Settings.CreateDirectoryContextMenu();
                            else
                                Settings.RemoveDirectoryContextMenu();

                            // picture context
                            if (vDialog.PicturesContext.Checked)
                                Settings.CreatePictureContextMenu();
                            else
                                Settings.RemovePictureContextMenu();
                        }
                        catch (Exception vException)
                        {
                            MessageBox.Show(
                                "An error had occured while trying to change registry values: " + 
                                vException.Message,
                                "Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                        }
                    }

                // load settings
                LoadSettings();
            }
        }

        /// <summary>
        /// Walks the whole tree depth-first. An unreadable folder throws out of the walk to the
        /// caller.
        /// </summary>
        private void AddFoldersToPendingImages(string parentFolderPath)
        {
            foreach (string fileName in Directory.GetFiles(parentFolderPath))
                AddToPendingImages(fileName);

            foreach (string subFolder in Directory.GetDirectories(parentFolderPath))
                AddFoldersToPendingImages(subFolder);
        }

        private void AddToPendingImages(string Path)
        {
            // get item attributes
            FileAttributes attr = File.GetAttributes(Path);

            // if we got a directory, enum all the files and add them to the array
            if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                FilesLeft.AddRange(Directory.GetFiles(Path));
            else
                FilesLeft.Add(Path);

            // set new progress bar maximum
            CurrentProgress.Maximum = FilesLeft.Count - 1;
            CurrentProgress.Value = 0;
        }

        /// <summary>
        /// Loading is sequential. The next file starts only when the previous fade-in completes, or
        /// at once when a file fails. A long run of failing files therefore recurses through
        /// LoadImage on one call stack.
        /// </summary>
        private void LoadNextPendingFile()
        {
            // if there are no images
            if (FilesLeft.Count == 0)
            {
                // hide the progress bar, and stop showing that we are loading images
                LoadingImages = false;
                HideProgressbar();
                return;
            }

            // if progress bar is hidden 
            if (CurrentProgress.Opacity == 0)
                // show progress bar
                ShowProgressbar();

            // get image path, and location
            string sPath = FilesLeft[0];

            // remove file from the array
            FilesLeft.RemoveAt(0);

            // start loading image
            LoadImage(sPath);
        }

        private void LoadImage(string imagePath)
        {
            // Any read, decode or resize failure drops the file, shrinks the progress bar maximum
            // by one and moves on to the next pending file.
            try
            {
                // create new _3d picture
                MemoryStream stream = new MemoryStream(File.ReadAllBytes(imagePath));
                BitmapFrame image = ImageResizer.ReadBitmapFrame(stream);
                // The thumbnail keeps the aspect ratio and is capped at ThumbnailWidth. A
                // 4000x3000 image becomes 200x150 at the default width; a narrower image keeps its
                // own size.
                double ratio = (double)image.PixelHeight / image.PixelWidth;
                int width = image.PixelWidth > ThumbnailWidth ? ThumbnailWidth : image.PixelWidth;
                int height = (int)(ratio * width);
                BitmapFrame resizedImage = ImageResizer.FastResize(image, width, height);

                // create imagebrush
                ImageBrush imageBrush = new ImageBrush();
                imageBrush.ImageSource = resizedImage;
                imageBrush.Stretch = mySettings.CropThumbnails ? Stretch.UniformToFill : Stretch.Uniform;

                _3DPicture newPicture = new _3DPicture(new Point3D(0, 0, 0), PictureWidth, PictureHeight, imageBrush);

                // set picture location
                if (Pictures.Count > 0)
                    newPicture.Location = new Point3D(0, 0, Pictures[Pictures.Count - 1].Location.Z + DistancePerImage);

                // add picture to our collection
                Pictures.Add(newPicture);

                // add events
                newPicture.Model.MouseDown +=
                    new System.Windows.Input.MouseButtonEventHandler(Model_MouseDown);
                newPicture.Model.MouseEnter +=
                    new System.Windows.Input.MouseEventHandler(Model_MouseEnter);
                newPicture.Model.MouseLeave +=
                    new System.Windows.Input.MouseEventHandler(Model_MouseLeave);

                // assign values
                newPicture.ImagePath = imagePath;
                // The transform name is built from the picture's index. It stays unique because
                // indices only grow until ClearMenuItem_Click unregisters every name and empties
                // the list.
                newPicture.TransformName = "Transform" + (Pictures.Count - 1).ToString();

                // register transform name
                MainViewPort.RegisterName(newPicture.TransformName, newPicture.Model.Transform);

                // store object index
                newPicture.Model.SetValue(ModelIndexProp, Pictures.Count - 1);

                // add model to the viewport
                MainViewPort.Children.Add(newPicture.Model);

                // animate it's opacity
                ImageLoadAnimation(newPicture);

                // we are currently loading images
                LoadingImages = true;
            }
            catch(System.Exception)
            {
                // decrease progress bar
                CurrentProgress.Maximum -= 1;

                // load another image
                LoadNextPendingFile();
            }
        }

        private void ShowProgressbar()
        {
            StartProgressAnimation(0.0, 1.0);
        }

        private void HideProgressbar()
        {
            StartProgressAnimation(1.0, 0.0);
        }

        private void StartProgressAnimation(double From, double To)
        {
            Storyboard myStoryboard =
                new Storyboard();

            DoubleAnimation myAnimation = new DoubleAnimation(
                From,
                To,
                System.TimeSpan.FromSeconds(1.25));

            Storyboard.SetTargetName(myAnimation, this.CurrentProgress.Name);
            Storyboard.SetTargetProperty(
                myAnimation, new PropertyPath(Control.OpacityProperty));

            myStoryboard.Children.Add(myAnimation);
            // This is begun against the window so the progress bar's name resolves in the window's
            // name scope.
            myStoryboard.Begin(this);
        }

        #region 3D Viewport And Mouse Events

        private void Model_MouseLeave(object sender, MouseEventArgs e)
        {
            // get our model object
            System.Windows.Media.Media3D.ModelUIElement3D myModel =
                (System.Windows.Media.Media3D.ModelUIElement3D)sender;

            // get related picture object
            _3DPicture myPicture = GetPictureObjectFromModel(myModel);

            // animate model out
            AnimateImageModel(myPicture, false);

            // clean memory
            CleanMemory();
        }

        private void Model_MouseEnter(object sender, MouseEventArgs e)
        {
            // get our model object
            System.Windows.Media.Media3D.ModelUIElement3D myModel =
                (System.Windows.Media.Media3D.ModelUIElement3D)sender;

            // prepare to focus on this model
            CurrentIndex = (int)myModel.GetValue(ModelIndexProp);

            // get related picture object
            _3DPicture myPicture = GetPictureObjectFromModel(myModel);

            // animate model in
            AnimateImageModel(myPicture, true);
        }

        private void Model_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // get our model object
                System.Windows.Media.Media3D.ModelUIElement3D myModel =
                    (System.Windows.Media.Media3D.ModelUIElement3D)sender;

                // get picture object related
                _3DPicture myPicture = GetPictureObjectFromModel(myModel);

                // show image preview
                try
                {
                    SetPreviewImage(myPicture.ImagePath);
                }
                catch
                {
                    // If the full-size file can no longer be read, the preview falls back to the
                    // thumbnail already in memory.
                    PreviewImage.Source = myPicture.imageBrush.ImageSource;
                }
                AnimatePreviewImage(true);
            }
        }
        #endregion

        #region Preview Imaging 
        private void AnimatePreviewImage(bool Show)
        {
            PreviewImage.Visibility = Show ? Visibility.Visible : Visibility.Hidden;

            // create new storyboard
            Storyboard myStoryboard =
                new Storyboard();

            // With no From, the fade starts from the current opacity.
            DoubleAnimation myAnimation = new DoubleAnimation();
            myAnimation.To = Show ? 1 : 0;
            myAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(0.4));
            Storyboard.SetTargetProperty(myAnimation, new PropertyPath(Control.OpacityProperty));
            Storyboard.SetTargetName(myAnimation, this.PreviewImage.Name);
            
            myStoryboard.Children.Add(myAnimation);
            myStoryboard.Begin(this);
        }

        private void AnimateImageModel(_3DPicture myPicture, bool AnimateIn)
        {
            System.Windows.Media.Media3D.ModelUIElement3D myModel = myPicture.Model;

            // create storyboard
            Storyboard myStoryboard =
                new Storyboard();

            // get transform name
            string myTransformName = myPicture.TransformName;

            // get our transformation
            TranslateTransform3D myTransform =(TranslateTransform3D)myModel.Transform;

            // move the image
            DoubleAnimation myMoveAnimation = new DoubleAnimation();
            // Sliding in targets the current offset plus SlideoutHeight (0 to 3). Sliding out
            // always returns to 0. No From is set, so a slide that is reversed midway starts from
            // where it is.
            myMoveAnimation.To = AnimateIn ? myTransform.OffsetY + SlideoutHeight : 0;
            myMoveAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(Acceleration));
            Storyboard.SetTargetProperty(myMoveAnimation, new PropertyPath("OffsetY"));
            Storyboard.SetTargetName(myMoveAnimation, myTransformName);
            myStoryboard.Children.Add(myMoveAnimation);

            // The text changes only on enter, so the old name stays visible while it fades out.
            if(AnimateIn)
                this.ImageName.Text = myPicture.FileName;

            // animate image name label
            DoubleAnimation myNameFadeAnimation = new DoubleAnimation();
            myNameFadeAnimation.To = AnimateIn ? 1 : 0;
            myNameFadeAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(0.25));
            Storyboard.SetTargetProperty(myNameFadeAnimation, new PropertyPath(Control.OpacityProperty));
            Storyboard.SetTargetName(myNameFadeAnimation, this.ImageName.Name);
            myStoryboard.Children.Add(myNameFadeAnimation);

            // animate image name panel
            ThicknessAnimation myNamePanelAnimation = new ThicknessAnimation();
            myNamePanelAnimation.To = new Thickness(10, 10, 10, AnimateIn ? 10 : 0);
            myNamePanelAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(0.25));
            Storyboard.SetTargetProperty(myNamePanelAnimation, new PropertyPath(Control.MarginProperty));
            Storyboard.SetTargetName(myNamePanelAnimation, this.ImageNameBorder.Name);
            myStoryboard.Children.Add(myNamePanelAnimation);

            // change the background image
            if (AnimateIn)
            {
                BackgroundImage.Visibility = Visibility.Visible;
                BackgroundImage.Source = myPicture.imageBrush.ImageSource;
            }

            DoubleAnimation myBackgroundFadeAnimation = new DoubleAnimation();
            // The hovered thumbnail shows behind the scene at 25% opacity.
            myBackgroundFadeAnimation.To = AnimateIn ? 0.25 : 0;
            myBackgroundFadeAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(0.25));
            Storyboard.SetTargetProperty(myBackgroundFadeAnimation, new PropertyPath(Control.OpacityProperty));
            Storyboard.SetTargetName(myBackgroundFadeAnimation, this.BackgroundImage.Name);
            myStoryboard.Children.Add(myBackgroundFadeAnimation);

            // attach events
            myStoryboard.Completed +=
                new EventHandler(AnimationImageModel_Completed);

            // begin storyboard
            myStoryboard.Begin(MainViewPort);
            // Transform names live in MainViewPort's name scope, while ImageName, ImageNameBorder
            // and BackgroundImage are resolved from the window's, so the storyboard is begun
            // against both roots.
            myStoryboard.Begin(this);
        }

        private void AnimationImageModel_Completed(object sender, EventArgs e)
        {
            // Completed fires once per Begin. The image is hidden only when the fade has actually
            // reached 0, so a hover that follows straight after leaves it visible.
            if (BackgroundImage.Opacity == 0.0)
                BackgroundImage.Visibility = Visibility.Hidden;
        }
        #endregion

        private void ImageLoadAnimation(_3DPicture picture)
        {
            // create storyboard
            Storyboard myStoryboard =
                new Storyboard();

            // register texture name
            string imageBrushName = "currentOpacity";
            // Every picture reuses the single name currentOpacity. This only works because images
            // load one at a time and ImageLoadAnimation_Ended unregisters the name before the next
            // load registers it again.
            MainViewPort.RegisterName(imageBrushName, picture.imageBrush);

            // create opacity animation
            DoubleAnimation myAnimation = new DoubleAnimation();
            myAnimation.From = 0;
            myAnimation.To = 1;
            myAnimation.Duration = new Duration(ImageLoadAnimationTime);
            Storyboard.SetTargetProperty(myAnimation, new PropertyPath(Brush.OpacityProperty));
            Storyboard.SetTargetName(myAnimation, imageBrushName);

            // add animation to the storyboard
            myStoryboard.Children.Add(myAnimation);

            // attach events
            myStoryboard.Completed +=
                new EventHandler(ImageLoadAnimation_Ended);

            // begin animation
            myStoryboard.Begin(MainViewPort);
        }

        private void ImageLoadAnimation_Ended(object sender, EventArgs e)
        {
            // increase progress bar
            CurrentProgress.Value += 1;

            // if we are done
            if(CurrentProgress.Value == CurrentProgress.Maximum)
                HideProgressbar();

            // unregister useless texture name
            UnregisterName("currentOpacity");

            // clean memory after ups and downs
            CleanMemory();

            // load next image
            LoadNextPendingFile();
        }

        private _3DPicture GetPictureObjectFromModel(System.Windows.Media.Media3D.ModelUIElement3D model)
        {
            // The stored index matches the list position only because Pictures is appended to or
            // cleared as a whole, never edited in the middle.
            return Pictures[(int)model.GetValue(ModelIndexProp)];
        }

        #region User Input
        // key down
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch(e.Key)
            {
                case System.Windows.Input.Key.Left:
                    PreviewPreviousImage();
                    break;
                case System.Windows.Input.Key.Right:
                    PreviewNextImage();
                    break;
                case System.Windows.Input.Key.F1:
                    FullScreen = !FullScreen;
                    break;
                case System.Windows.Input.Key.Escape:
                    // Escape only leaves full screen. F1 toggles it.
                    if (FullScreen) FullScreen = false;
                    break;
            }
        }

        /// <summary>
        /// This runs on a worker thread. While the left button is held it samples the mouse every
        /// 20 ms, so lastPos is the position about one sample before release. Camera moves are
        /// posted to the UI context captured when the window was created.
        /// </summary>
        private void AccelerationThread()
        {
            // wait until the mouse button is up
            Point lastPos = CurrentMousePos;
            while (LeftMouseDown)
            {
                lastPos = CurrentMousePos;
                Thread.Sleep(20);
            }

            // The release speed is the last sample's vertical movement times 0.3. A 10 px move
            // gives speed 3, which drops by Acceleration (0.2) every 50 ms, so the camera coasts
            // for 15 steps, about 0.75 s.
            double
                MoveDirection = (CurrentMousePos.Y - lastPos.Y) * 0.3,
                currentSpeed = MoveDirection;

            // determine direction, true - forwards, false - backwards
            bool Direction = (currentSpeed > 0);

            // set acceleration bool to true
            AllowAcceleration = true;

            // perform motion
            if (currentSpeed != 0)
            {
                // Coasting ends when the speed crosses zero or when AllowAcceleration is cleared.
                // The wheel, a new press, a middle click and closing the window all clear it.
                while (AllowAcceleration && 
                    ((Direction && currentSpeed > 0) || (!Direction && currentSpeed < 0)))
                {
                    // move camera
                    Context.Post(new SendOrPostCallback(MoveCameraZ), currentSpeed);

                    // decrease speed
                    currentSpeed += Direction ? -Acceleration : +Acceleration;

                    // stall
                    Thread.Sleep(50);
                }
            }
        }
                
        // wheel
        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // disable acceleration
            AllowAcceleration = false;

            // One wheel notch (delta 120) moves the camera 26.4 units. Scrolling up moves it back
            // toward the start point.
            CameraZ -= e.Delta * 0.22;
        }
        // mouse button down
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // left mouse button
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Stops any coasting from the previous release before a new sampling thread
                // starts.
                AllowAcceleration = false;
                LeftMouseDown = true;

                // create new thread
                Thread newThread = new Thread(AccelerationThread);
                newThread.Start();
                return;
            }

            // center mouse button
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                AllowAcceleration = false;

                // reset camera to it's original position
                ViewPortCamera.Position = CameraStartPoint;
            }
        }
        // mouse button up
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LeftMouseDown = false;
        }
        // mouse move
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            CurrentMousePos = e.GetPosition(MainViewPort);

            // if we have a correct last position
            double
                dAngleElevation = (CurrentMousePos.Y - LastMousePos.Y) * 0.3,
                dAngleRotation = (CurrentMousePos.X - LastMousePos.X) * 0.3;

            // (0, 0) marks "no previous position". A real move to exactly (0, 0) just resets the
            // baseline.
            if (LastMousePos == new Point(0, 0))
            {
                LastMousePos = CurrentMousePos;
                return;
            }

            /* MOVING THINGS AROUND */
            // perform right button drag actions
            if (e.RightButton == MouseButtonState.Pressed &&
                e.LeftButton == MouseButtonState.Pressed)
            {
                // move camera x, y
                CameraX += dAngleRotation;
                CameraY += dAngleElevation;
            }
            else
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // move camera z
                CameraZ += dAngleElevation;
            }else
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // move viewport camera x
                CameraX += dAngleRotation;
            }

            /* END OF MOVING THINGS AROUND */

            // save mouse pos
            LastMousePos = CurrentMousePos;
        }
        #endregion

        // move camera's Z position, with relative param
        private void MoveCameraZ(object RelativeZ)
        {
            CameraZ += (double)RelativeZ;
        }

        private double CameraZ
        {
            get
            {
                return this.ViewPortCamera.Position.Z;
            }

            set
            {
                PerspectiveCamera cam =
                    this.ViewPortCamera;

                // check if we have anything
                if (Pictures.Count == 0)
                    return;

                // The camera Z is clamped between CameraStartPoint.Z and 30 units short of the
                // last picture. With three pictures at Z 0, 25 and 50, the camera stops at Z 20.
                // The upper bound is tested first, so it wins when the two bounds overlap.
                if (value >= Pictures[Pictures.Count - 1].Location.Z - 30)
                    value = Pictures[Pictures.Count - 1].Location.Z - 30;
                else if (value <= CameraStartPoint.Z)
                    value = CameraStartPoint.Z;

                cam.Position =
                    new Point3D(
                        cam.Position.X,
                        cam.Position.Y,
                        value);
            }
        }

        private double CameraX 
        {
            get
            {
                return this.ViewPortCamera.Position.X;
            }

            set
            {
                PerspectiveCamera cam =
                    this.ViewPortCamera;

                cam.Position =
                    new Point3D(
                        value,
                        cam.Position.Y,
                        cam.Position.Z);
            }        
        }

        private double CameraY
        {
            get
            {
                return this.ViewPortCamera.Position.Y;
            }

            set
            {
                PerspectiveCamera cam =
                    this.ViewPortCamera;

                cam.Position =
                    new Point3D(
                        cam.Position.X,
                        value,
                        cam.Position.Z);
            }
        }

        private PerspectiveCamera ViewPortCamera
        {
            // return current camera
            get
            {
                // get viewport camera
                PerspectiveCamera cam =
                    this.MainViewPort.Camera as PerspectiveCamera;

                return cam;
            }

            set
            {
                ViewPortCamera = value;
            }
        }

        #region Menu Commands
        private void LoadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // create open file dialog
            OpenFileDialog dialog = new OpenFileDialog();

            // show dialog
            dialog.Multiselect = true;
            dialog.Filter = "Image Files(*.jpg; *.jpeg; *.gif; *.bmp; *.png)|*.jpg; *.jpeg; *.gif; *.bmp; *.png| All Files (*.*)|*.*";

            string[] filenames;
            if(dialog.ShowDialog().Value)
            {
                filenames = dialog.FileNames;

                // prepare for loading of files
                foreach(string filename in filenames)
                {
                    AddToPendingImages(filename);
                }

                // This runs before the new files are loaded, so it moves to the last picture
                // already in the viewport.
                FocusLastImage();

                // if we are NOT loading images, start loading ones
                if (!LoadingImages)
                    LoadNextPendingFile();
            }
        }

        private void LoadFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog =
                new System.Windows.Forms.FolderBrowserDialog();

            dialog.ShowNewFolderButton = false;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // ask whether to load images within subfolders
                if (MessageBox.Show("Load subfolders within?", "Load subfodlers within?", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    // Yes loads the whole tree. No loads only the folder's top-level files.
                    AddFoldersToPendingImages(dialog.SelectedPath);
                }
                else
                    // add selected folder to pending images
                    AddToPendingImages(dialog.SelectedPath);

                FocusLastImage();

                // if we are NOT loading images, start loading ones
                if (!LoadingImages)
                    LoadNextPendingFile();
            }
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.vendor.example");
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.vendor.example/about.php");
        }

        private void ClearMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // clear pending images
            FilesLeft.Clear();

            // hide the preview of a picture being removed
            AnimatePreviewImage(false);

            // get our light id
            Visual3D firstObj = MainViewPort.Children[0];

            // remove all elements from the 3d viewport
            MainViewPort.Children.Clear();
            MainViewPort.Children.Add(firstObj);

            // remove all pictures from pictures collection
            foreach (_3DPicture vPicture in Pictures)
            {
                UnregisterName(vPicture.TransformName);
                vPicture.Dispose();
            }
            
            Pictures.Clear();

            // hide the progress bar
            HideProgressbar();

            // focus back on what you were doing
            ViewPortCamera.Position = CameraStartPoint;                      
        }
        #endregion

        #region Preview Controls Events
        private void PreviewImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // if we are clicking on controls, return
            if (ControlsEnabled)
                return;

            AnimatePreviewImage(false);

            // clean memory
            CleanMemory();
        }
        private void ImageControls_MouseEnter(object sender, MouseEventArgs e)
        {
            ControlsEnabled = true;
        }

        private void ImageControls_MouseLeave(object sender, MouseEventArgs e)
        {
            ControlsEnabled = false;
        }

        private void NextImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PreviewNextImage();
        }

        private void PreviousImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PreviewPreviousImage();
        }

        private void OpenImageLocation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens Explorer with the current picture's file selected. The path is quoted so
            // spaces survive.
            System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + Pictures[CurrentIndex].ImagePath + "\"");
        }

        private void Open_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starting a file path opens it in the program associated with its type.
            System.Diagnostics.Process.Start(Pictures[CurrentIndex].ImagePath);
        }

        private void PreviewNextImage()
        {
            // we can overflow, in such case, we have to quit
            if(CurrentIndex < Pictures.Count - 1)
            {
                // increase current index
                CurrentIndex++;

                // preview the image
                SetPreviewImage(Pictures[CurrentIndex].ImagePath);

                // focus on the last model
                FocusOnModel(CurrentIndex);
            }
        }

        private void PreviewPreviousImage()
        {
            // if we have not reached 0, we can overflow
            if (CurrentIndex > 0)
            {
                // decrease current index
                CurrentIndex--;

                // preview the image
                SetPreviewImage(Pictures[CurrentIndex].ImagePath);

                // focus on the last model
                FocusOnModel(CurrentIndex);
            }
        }

        private void SetPreviewImage(string imagePath)
        {
            // load image from the file
            BitmapFrame resizedImage = LoadImageFromFile(imagePath);

            // assign preview image
            PreviewImage.Source = resizedImage;

            // clean the memory
            CleanMemory();
        }
        #endregion

        public bool FullScreen
        {
            get
            {
                // Full screen is inferred from the border style, so any code setting WindowStyle
                // to None also reads as full screen.
                return this.WindowStyle == System.Windows.WindowStyle.None;
            }

            set
            {
                if (value)
                {
                    this.WindowStyle = System.Windows.WindowStyle.None;
                    this.Topmost = true;
                    this.TopMenu.Visibility = Visibility.Hidden;

                    // Dropping to Normal first forces a fresh maximise, so a window that was
                    // already maximised is resized for the borderless style.
                    WindowState = System.Windows.WindowState.Normal;
                    WindowState = System.Windows.WindowState.Maximized;

                    // make full screen wording apear
                    FullScreenNote.Visibility = Visibility.Visible;
                    StartFullScreenNoteAnimation();
                }else
                {
                    this.Topmost = false;
                    this.TopMenu.Visibility = Visibility.Visible;
                    this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                   
                }
            }
        }

        private void StartFullScreenNoteAnimation()
        {
            Storyboard myStoryboard = new Storyboard();
            // The fade plays 1.25 s in and then reverses, so the note is hidden after about 2.5 s.
            DoubleAnimation myFadeAnimation = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(1.25));
            myFadeAnimation.AutoReverse = true;
            Storyboard.SetTargetName(myFadeAnimation, FullScreenNote.Name);
            Storyboard.SetTargetProperty(myFadeAnimation, new PropertyPath(Control.OpacityProperty));
            myStoryboard.Children.Add(myFadeAnimation);

            myStoryboard.Completed += new EventHandler(FullScreenNoteAnimation_Completed);
            myStoryboard.Begin(this);
        }

        private void FullScreenNoteAnimation_Completed(object sender, EventArgs e)
        {
            FullScreenNote.Visibility = Visibility.Hidden;
        }

        private void CleanMemory()
        {
            // Free unecessary memory
            System.Diagnostics.Process vProcess =
                System.Diagnostics.Process.GetCurrentProcess();

            // Passing -1 for both sizes asks Windows to trim the process working set. Trimmed
            // pages are paged back in when touched, so this runs after hover, preview and load
            // steps rather than in a loop.
            SetProcessWorkingSetSize(vProcess.Handle, -1, -1);
        }

        private void FocusOnModel(int index)
        {
            if (Pictures.Count > 0)
            {
                // Places the camera 33 units before the picture, for example at Z 17 for a picture
                // at Z 50, subject to the CameraZ clamp.
                CameraZ = Pictures[index].Location.Z - 33;
            }
            else
                ViewPortCamera.Position = CameraStartPoint;
        }

        private void FocusLastImage()
        {
            // This targets the picture's own Z, which the setter clamps to 30 units before it.
            if (Pictures.Count > 0)
                CameraZ = Pictures[Pictures.Count-1].Location.Z;
            else
                ViewPortCamera.Position = CameraStartPoint;
        }

        private BitmapFrame LoadImageFromFile(string imagePath)
        {
            byte[] imageData = File.ReadAllBytes(imagePath);
            // The bytes are read up front, so the file is not held open by the decoded frame. The
            // frame is full resolution, not a thumbnail.
            MemoryStream stream = new MemoryStream(imageData);
            return ImageResizer.ReadBitmapFrame(stream);
        }

        private void FullScreenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            FullScreen = true;
        }
    }
}
