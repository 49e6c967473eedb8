/*
 * Builds a WPF 3D picture: a flat rectangle textured with an image, with a flipped, fading copy
 * placed just below it as a reflection. The constructor bakes both rectangles into a Model3DGroup
 * at the given point through CreatePictureModel. It then wraps that group in a ModelUIElement3D
 * whose TranslateTransform3D moves the whole picture afterwards. Location reads and writes world
 * positions by adding or subtracting the construction point kept in ModelSpace, so callers never
 * handle the raw offset. CalculateNormal gives the face normal for each triangle of both
 * rectangles.
 */
namespace _3D_Picture_Viewer
{
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    class _3DPicture
    {
        public ModelUIElement3D Model;
        public TranslateTransform3D ModelTransform;
        public ImageBrush imageBrush;
        public string ImagePath;
        public string TransformName;
        /// <summary>
        /// Point the geometry was built around; every translation is measured from it, so it must
        /// not change after construction.
        /// </summary>
        private Point3D ModelSpace;

        public _3DPicture(Point3D Location, double Width, double Height, ImageBrush image)
        {
            ImagePath = null;
            ModelSpace = Location;
            imageBrush = image;
            Model = new ModelUIElement3D();
            Model.Model = CreatePictureModel(Location, Width, Height, imageBrush);
            // The translation copies whatever offsets the element's transform holds at this point,
            // so a fresh identity transform gives zero displacement.
            ModelTransform = new TranslateTransform3D(Model.Transform.Value.OffsetX, Model.Transform.Value.OffsetY, Model.Transform.Value.OffsetZ);
            Model.Transform = ModelTransform;
        }

        /// <summary>
        /// Only drops references; afterwards Model is null, so Location or any other use of Model
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            Model = null;
            ModelTransform = null;
            imageBrush = null;
            ImagePath = null;
            TransformName = null;
        }

        public Point3D Location
        {
            get
            {
                Matrix3D matrix = Model.Transform.Value;
                // World position is the translation plus ModelSpace; built at (1, 2, 0) and
                // translated by (2, 0, 0), this returns (3, 2, 0).
                return new Point3D(matrix.OffsetX + ModelSpace.X, matrix.OffsetY + ModelSpace.Y, matrix.OffsetZ + ModelSpace.Z);
            }
            set
            {
                // Stores value minus ModelSpace, so moving a picture built at (1, 2, 0) to (3, 2,
                // 0) gives a translation of (2, 0, 0); the field and Model.Transform are
                // reassigned together so they stay the same object.
                ModelTransform = new TranslateTransform3D(value.X - ModelSpace.X, value.Y - ModelSpace.Y, value.Z - ModelSpace.Z);
                Model.Transform = ModelTransform;
            }
        }

        /// <summary>
        /// ImagePath is null until a caller sets it, and GetFileNameWithoutExtension then returns
        /// null.
        /// </summary>
        public string FileName { get { return System.IO.Path.GetFileNameWithoutExtension(ImagePath); } }

        /// <summary>
        /// Location is the top-right corner: the rectangle reaches Width toward −X and Height
        /// toward −Y, flat at Location.Z. image.ImageSource must be non-null because its size
        /// drives the reflection bitmap.
        /// </summary>
        public static Model3DGroup CreatePictureModel(Point3D Location, double Width, double Height, ImageBrush image)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            // First triangle: top-right, bottom-right, bottom-left.
            Point3D p0 = Location;
            Point3D p1 = new Point3D(Location.X, Location.Y - Height, Location.Z);
            Point3D p2 = new Point3D(Location.X - Width, Location.Y - Height, Location.Z);
            mesh.Positions.Add(p0);
            mesh.Positions.Add(p1);
            mesh.Positions.Add(p2);

            // Second triangle: bottom-left, top-left, top-right, turning the same way as the first
            // so both normals agree.
            Point3D p3 = new Point3D(Location.X - Width, Location.Y - Height, Location.Z);
            Point3D p4 = new Point3D(Location.X - Width, Location.Y, Location.Z);
            Point3D p5 = new Point3D(Location.X, Location.Y, Location.Z);
            mesh.Positions.Add(p3);
            mesh.Positions.Add(p4);
            mesh.Positions.Add(p5);

            // The indices are simply 0 to 5 because no vertex is shared; the two diagonal corners
            // are stored twice.
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(3);
            mesh.TriangleIndices.Add(4);
            mesh.TriangleIndices.Add(5);

            // With Width 2 and Height 1 both triangles yield (0, 0, −2), pointing toward −Z and
            // not normalized; all three vertices of a triangle get it, so each face shades flat.
            Vector3D normal = CalculateNormal(p0, p1, p2);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            normal = CalculateNormal(p3, p4, p5);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);

            Material material;
            // UniformToFill covers the whole rectangle, so the image alone is used; for any other
            // stretch a black layer lies underneath, and areas the image leaves uncovered show
            // black.
            if (image.Stretch == Stretch.UniformToFill)
                material = new DiffuseMaterial(image);
            else
            {
                MaterialGroup materialGroup = new MaterialGroup();
                materialGroup.Children.Add(new DiffuseMaterial(new SolidColorBrush(Colors.Black)));
                materialGroup.Children.Add(new DiffuseMaterial(image));
                material = materialGroup;
            }
            // u runs from 0 at the Location edge to 1 at the X − Width edge, and v from 0 at the
            // top to 1 at the bottom, following the vertex order above.
            mesh.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            mesh.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            mesh.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            mesh.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            mesh.TextureCoordinates.Add(new System.Windows.Point(1, 0));
            mesh.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            GeometryModel3D geometricModel = new GeometryModel3D(mesh, material);
            Model3DGroup model = new Model3DGroup();
            model.Children.Add(geometricModel);
            // Set Position, Size, Image and reversed Image
            MeshGeometry3D reversedModelMesh = new MeshGeometry3D();
            p0 = Location;
            p1 = new Point3D(Location.X, Location.Y - Height, Location.Z);
            p2 = new Point3D(Location.X - Width, Location.Y - Height, Location.Z);
            // With Y = 0 and Height = 1 the front spans −1 to 0 and the copy spans −1.98 to −0.98,
            // so the two overlap in a 0.02 strip at the same Z.
            double offset = -Height + 0.02;
            p0.Offset(0, offset, 0);
            p1.Offset(0, offset, 0);
            p2.Offset(0, offset, 0);
            reversedModelMesh.Positions.Add(p0);
            reversedModelMesh.Positions.Add(p1);
            reversedModelMesh.Positions.Add(p2);
            p3 = new Point3D(Location.X - Width, Location.Y - Height, Location.Z);
            p4 = new Point3D(Location.X - Width, Location.Y, Location.Z);
            p5 = new Point3D(Location.X, Location.Y, Location.Z);
            p3.Offset(0, offset, 0);
            p4.Offset(0, offset, 0);
            p5.Offset(0, offset, 0);
            reversedModelMesh.Positions.Add(p3);
            reversedModelMesh.Positions.Add(p4);
            reversedModelMesh.Positions.Add(p5);
            reversedModelMesh.TriangleIndices.Add(0);
            reversedModelMesh.TriangleIndices.Add(1);
            reversedModelMesh.TriangleIndices.Add(2);
            reversedModelMesh.TriangleIndices.Add(3);
            reversedModelMesh.TriangleIndices.Add(4);
            reversedModelMesh.TriangleIndices.Add(5);

            // The reflection texture comes from rendering an off-screen Image control, sized to
            // the source, into a bitmap.
            System.Windows.Controls.Image modelImage = new System.Windows.Controls.Image();
            modelImage.Source = image.ImageSource;
            modelImage.Width = image.ImageSource.Width;
            modelImage.Height = image.ImageSource.Height;
            modelImage.Stretch = image.Stretch;
            GradientStopCollection maskColors = new GradientStopCollection();
            // At angle 90 the gradient runs top to bottom: transparent down to the middle, then
            // fading to opaque at the bottom edge.
            maskColors.Add(new GradientStop(Colors.Transparent, 0.5));
            maskColors.Add(new GradientStop(Colors.Black, 1));
            modelImage.OpacityMask = new LinearGradientBrush(maskColors, 90);

            // Scaling by −1 and then shifting down by the height flips the image inside its own
            // bounds; the mask flips with it, so the opaque end ends up at the top, next to the
            // picture.
            TransformGroup group = new TransformGroup();
            group.Children.Add(new System.Windows.Media.ScaleTransform(1, -1));
            group.Children.Add(new System.Windows.Media.TranslateTransform(0, modelImage.Height));
            modelImage.RenderTransform = group;

            // The control is in no visual tree, so Measure and Arrange are called directly to give
            // it a layout size before rendering; the int casts truncate fractional sizes.
            modelImage.Measure(new System.Windows.Size(modelImage.Width, modelImage.Height));
            modelImage.Arrange(new System.Windows.Rect(modelImage.DesiredSize));
            System.Windows.Media.Imaging.RenderTargetBitmap bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
                (int)modelImage.Width,
                (int)modelImage.Height,
                0,
                0,
                System.Windows.Media.PixelFormats.Default);
            bmp.Render(modelImage);

            ImageBrush reverseImage = new ImageBrush(bmp);
            reverseImage.Stretch = image.Stretch;
            reverseImage.Opacity = 0.6;

            Material reversedModelMaterial;
            // Only Uniform gets a backing strip under the reflection, while the front face tests
            // UniformToFill, so Fill and None get a black layer on the front but none here.
            if (image.Stretch == Stretch.Uniform)
            {
                // A one-pixel-wide black column as tall as the image, opaque in its top half and
                // fading below, is stretched across the rectangle with Fill, so uncovered bands
                // darken with the same fade.
                System.Windows.Controls.Grid imageFrame = new System.Windows.Controls.Grid();
                imageFrame.Width = 1.0;
                imageFrame.Height = modelImage.Height;
                imageFrame.Background = new SolidColorBrush(Colors.Black);
                maskColors = new GradientStopCollection();
                maskColors.Add(new GradientStop(Colors.Black, 0.5));
                maskColors.Add(new GradientStop(Colors.Transparent, 1));
                imageFrame.OpacityMask = new LinearGradientBrush(maskColors, 90);
                imageFrame.Measure(new System.Windows.Size(imageFrame.Width, imageFrame.Height));
                imageFrame.Arrange(new System.Windows.Rect(imageFrame.DesiredSize));
                System.Windows.Media.Imaging.RenderTargetBitmap bmpFrame = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    (int)imageFrame.Width,
                    (int)imageFrame.Height,
                    0,
                    0,
                    System.Windows.Media.PixelFormats.Default);
                bmpFrame.Render(imageFrame);
                ImageBrush brushFrame = new ImageBrush(bmpFrame);
                brushFrame.Stretch = Stretch.Fill;
                brushFrame.Opacity = 0.85;

                reversedModelMaterial = new MaterialGroup();
                ((MaterialGroup)reversedModelMaterial).Children.Add(new DiffuseMaterial(brushFrame));
                ((MaterialGroup)reversedModelMaterial).Children.Add(new DiffuseMaterial(reverseImage));
                imageFrame = null;
                maskColors = null;
            }
            else
                reversedModelMaterial = new System.Windows.Media.Media3D.DiffuseMaterial(reverseImage);
            // Uses the same mapping as the front face so the flipped bitmap lines up with its
            // rectangle.
            reversedModelMesh.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            reversedModelMesh.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            reversedModelMesh.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            reversedModelMesh.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            reversedModelMesh.TextureCoordinates.Add(new System.Windows.Point(1, 0));
            reversedModelMesh.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            GeometryModel3D reversedGeometricModel = new GeometryModel3D(reversedModelMesh, reversedModelMaterial);
            modelImage = null;
            group = null;
            maskColors = null;
            model.Children.Add(reversedGeometricModel);

            return model;
        }

        /// <summary>
        /// Crosses the edges p0→p1 and p1→p2 without normalizing; the length is twice the
        /// triangle's area, and the result is the zero vector when the points are collinear, such
        /// as when Width or Height is 0.
        /// </summary>
        public static Vector3D CalculateNormal(Point3D p0, Point3D p1, Point3D p2)
        {
            Vector3D v0 = new Vector3D(p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z);
            Vector3D v1 = new Vector3D(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            return Vector3D.CrossProduct(v0, v1);
        }
    }
}
