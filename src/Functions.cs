namespace _3D_Picture_Viewer
{
    class Functions
    {
        /// <summary>
        /// Converts a Windows Forms colour into a WPF one
        /// </summary>
        /// <param name="color">Colour to convert</param>
        public static System.Windows.Media.Color ConvertDrawColorToMedia(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
