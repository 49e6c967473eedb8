/*
 * Checks that user settings survive a save and that the context menu entries are written to and
 * removed from HKEY_CLASSES_ROOT. The first test saves through one settings instance and reads
 * through a second one. The registry tests act on the real shared registry, so each one creates
 * its entries, checks them and then removes them.
 */
using System.Drawing;
using Microsoft.Win32;
using Xunit;

namespace _3D_Picture_Viewer.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsAreReadByANewInstance()
        {
            // what the settings dialog's OK saves
            Properties.Settings vSaved = new Properties.Settings();
            vSaved.Color0 = Color.FromArgb(12, 34, 56);
            vSaved.BackStyle = 1;
            vSaved.BackgroundImage = "/pictures/back.png";
            vSaved.HighResolutionThumbs = true;
            vSaved.Save();

            // what the next start reads
            Properties.Settings vRead = new Properties.Settings();
            // Comparing ToArgb values compares only the colour channels, because Color equality
            // also compares how the colour was made.
            Assert.Equal(Color.FromArgb(12, 34, 56).ToArgb(), vRead.Color0.ToArgb());
            Assert.Equal(1, vRead.BackStyle);
            Assert.Equal("/pictures/back.png", vRead.BackgroundImage);
            Assert.True(vRead.HighResolutionThumbs);
        }

        [Fact]
        public void FolderContextMenuStartsTheProgramWithTheFolder()
        {
            // The exists check is only meaningful after create has written the keys.
            Settings.CreateDirectoryContextMenu();
            Assert.True(Settings.DirectoryContextMenuKeyExists());
            AssertCommandStartsProgram(@"Directory\shell\3DPictureViewer\command");

            Settings.RemoveDirectoryContextMenu();
            Assert.False(Settings.DirectoryContextMenuKeyExists());
        }

        [Fact]
        public void PictureContextMenuCoversEveryPictureType()
        {
            Settings.CreatePictureContextMenu();
            Assert.True(Settings.PictureContextMenuKeyExists());
            AssertCommandStartsProgram(@"SystemFileAssociations\.png\shell\3DPictureViewer\command");

            // one missing type makes the entry incomplete, and remove still clears the rest
            Registry.ClassesRoot.DeleteSubKeyTree(@"SystemFileAssociations\.gif\shell\3DPictureViewer");
            Assert.False(Settings.PictureContextMenuKeyExists());
            Settings.RemovePictureContextMenu();
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"SystemFileAssociations\.jpg\shell\3DPictureViewer"));
        }

        private static void AssertCommandStartsProgram(string commandKey)
        {
            using (RegistryKey vCommand = Registry.ClassesRoot.OpenSubKey(commandKey))
            {
                // The unnamed default value must be the quoted program path followed by a quoted
                // %1, which the shell replaces with the clicked path.
                Assert.Equal("\"" + typeof(Settings).Assembly.Location + "\" \"%1\"", vCommand.GetValue(""));
            }
        }
    }
}
