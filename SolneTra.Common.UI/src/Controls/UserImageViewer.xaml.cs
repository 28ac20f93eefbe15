/*
 * An image viewer control that loads a picture from a file path or an ImageSource, scales it so
 * its shorter side fills the control, lets the user pan it by dragging, and zooms it through
 * ImageZoom. _bitmapSource holds the unscaled bitmap and _originalSize the fitted size, and every
 * zoom step rescales from _bitmapSource. SetImage replaces the single Image on the canvas and
 * clamps its offset between the image's overhang and zero. _currentLeft and _currentTop are that
 * offset, shared by loading, zooming, dragging and snapshotting. SetViewableCaptureImage crops the
 * visible region into SnapshotImage, and setting SnapshotImage loads that crop back into the
 * viewer at zoom 100.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SolneTra.Common.UI.Extensions;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace SolneTra.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for UserImageViewer.xaml
    /// </summary>
    public partial class UserImageViewer
    {
        public static readonly DependencyProperty ImageZoomProperty =
            DependencyProperty.Register("ImageZoom", typeof(int), typeof(UserImageViewer),
            new PropertyMetadata(ImageZoomPropertyChangedCallback));

        public int ImageZoom
        {
            get => (int)GetValue(ImageZoomProperty);
            set => SetValue(ImageZoomProperty, value);
        }

        private static void ImageZoomPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Not a user image viewer, do nothing
            if (!(sender is UserImageViewer userImageViewer)) return;

            // Do nothing
            if (eventArgs.NewValue == null) return;

            // Zoom is a percentage of the fitted size: 100 shows the image fitted to the control,
            // and 200 doubles it.
            var zoomLevel = (int)eventArgs.NewValue;
            userImageViewer.SetZoomLevel(zoomLevel);
        }

        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register("ImagePath", typeof(string), typeof(UserImageViewer),
            new PropertyMetadata(ImagePathPropertyChangedCallback));

        public string ImagePath
        {
            get => (string)GetValue(ImagePathProperty);
            set => SetValue(ImagePathProperty, value);
        }

        private static void ImagePathPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Not a user image viewer, do nothing
            if (!(sender is UserImageViewer userImageViewer)) return;

            // Do nothing
            if (eventArgs.NewValue == null) return;

            // Setting ImagePath to the same string again raises no change, so the file is not
            // reloaded.
            userImageViewer.LoadImageIntoToViewer((string)eventArgs.NewValue);
        }

        public static readonly DependencyProperty SnapshotImageProperty =
            DependencyProperty.Register("SnapshotImage", typeof(ImageSource), typeof(UserImageViewer),
            new PropertyMetadata(SnapshotImageChangedCallback));

        public ImageSource SnapshotImage
        {
            get => (ImageSource)GetValue(SnapshotImageProperty);
            set => SetValue(SnapshotImageProperty, value);
        }

        private static void SnapshotImageChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Not a user image viewer, do nothing
            if (!(sender is UserImageViewer userImageViewer)) return;

            // Do nothing
            if (eventArgs.NewValue == null) return;

            userImageViewer.LoadImageIntoToViewer((ImageSource)eventArgs.NewValue);
        }

        public static readonly DependencyProperty ImageLoadedProperty =
            DependencyProperty.Register("ImageLoaded", typeof(bool), typeof(UserImageViewer));

        public bool ImageLoaded
        {
            get => (bool)GetValue(ImageLoadedProperty);
            set => SetValue(ImageLoadedProperty, value);
        }

        private const double ControlSize = 200;
        private Image _draggedImage;
        private Point _mousePosition;
        private BitmapSource _bitmapSource;
        private Size _originalSize;
        /// <summary>
        /// The offsets are the image's Canvas left and top, and they are zero or negative while the
        /// image is larger than the control. The _min values are the most negative offsets allowed,
        /// and SetImage sets them. _currentZoom starts at 0 and records the level of the last
        /// SetZoomLevel call.
        /// </summary>
        private double _minLeft, _minTop, _currentLeft, _currentTop, _currentZoom;

        public UserImageViewer()
        {
            InitializeComponent();
        }

        public void LoadImageIntoToViewer(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

            if (_bitmapSource != null)
                _bitmapSource = null;

            // Once we have the image loaded, there is no need to keep a file lock on it.
            // Once the stream has been destroyed, so does our lock on the file we loaded.
            using (Stream imageStreamSource = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var image = System.Drawing.Image.FromStream(imageStreamSource);

                // WPF measures bitmap Width and Height in units of 1/96 inch, so a bitmap carrying
                // this resolution reports a Width and Height equal to its pixel counts.
                if (image.HorizontalResolution != 96 || image.VerticalResolution != 96)
                {
                    ((Bitmap)image).SetResolution(96, 96);
                }

                // Orientation is applied to the GDI image before conversion, so the stored bitmap
                // and all later sizes use the upright dimensions.
                ImageOrientation(image);

                _bitmapSource = image.ToBitmapImage();
            }

            // Scale the image so that it fits the viewer on its shorter side
            _originalSize = GetWidthAndHeight(_bitmapSource.Width, _bitmapSource.Height);
            // Each scale factor is the fitted size over the source size. Example: a 200x200
            // control and an 800x600 image give a fitted size of 266x200, a factor near 0.333 on
            // each axis.
            var effect = new TransformedBitmap(_bitmapSource, new ScaleTransform(_originalSize.Width / _bitmapSource.Width,
                _originalSize.Height / _bitmapSource.Height));

            // Set before the new Image is placed. If the value changes, the callback rescales
            // whatever is on the canvas at that moment, and the SetImage call below then replaces
            // it.
            ImageZoom = 100;
            SetImage(new Image()
            {
                Source = effect,
            }, effect.Width, effect.Height, true);
            ImageLoaded = true;
        }

        public void LoadImageIntoToViewer(ImageSource image)
        {
            if (_bitmapSource != null)
                _bitmapSource = null;

            // Only a BitmapSource can be shown, because the sizes below are read from
            // _bitmapSource.
            _bitmapSource = image as BitmapSource;

            // Scale the image so that it fits the viewer on its shorter side
            _originalSize = GetWidthAndHeight(_bitmapSource.Width, _bitmapSource.Height);
            var effect = new TransformedBitmap(_bitmapSource, new ScaleTransform(_originalSize.Width / _bitmapSource.Width,
                _originalSize.Height / _bitmapSource.Height));

            ImageZoom = 100;
            SetImage(new Image()
            {
                Source = effect,
            }, effect.Width, effect.Height, true);
            ImageLoaded = true;
        }

        private void ImageOrientation(System.Drawing.Image img)
        {
            // Get image orientation Property (id 274)
            if (Array.IndexOf(img.PropertyIdList, 274) >= 0)
            {
                // Each recognised value from 2 to 8 is undone by one RotateFlip call; 1 and any
                // other value leave the image as it is.
                var orientation = (int)img.GetPropertyItem(274).Value[0];
                switch (orientation)
                {
                    case 1:
                        // No rotation required.
                        break;
                    case 2:
                        img.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        break;
                    case 3:
                        img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case 4:
                        img.RotateFlip(RotateFlipType.Rotate180FlipX);
                        break;
                    case 5:
                        img.RotateFlip(RotateFlipType.Rotate90FlipX);
                        break;
                    case 6:
                        img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case 7:
                        img.RotateFlip(RotateFlipType.Rotate270FlipX);
                        break;
                    case 8:
                        img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                }
            }
        }

        public void SetZoomLevel(double level)
        {
            // There is nothing to zoom until an image has been placed, which also covers zoom
            // changes that arrive before the first load finishes.
            if (ImageCanvas.Children.Count == 0) return;

            var width = _originalSize.Width * (level / 100);
            var height = _originalSize.Height * (level / 100);

            var effect = new TransformedBitmap(_bitmapSource, new ScaleTransform(width / _bitmapSource.Width, height / _bitmapSource.Height));

            // The offset is scaled by the change in zoom, so the view moves with the enlarged or
            // shrunk image; this step is skipped unless both offsets are non-zero. Example: going
            // from 100 to 150 with left -33 and top -20, the factor is 0.5, giving -49.5 and -30,
            // and SetImage then clamps them.
            if (_currentTop != 0 & _currentLeft != 0)
            {
                if (_currentZoom > level)
                {
                    var zoom = (_currentZoom - level) / 100;

                    _currentTop -= _currentTop * zoom;
                    _currentLeft -= _currentLeft * zoom;
                }
                else
                {
                    var zoom = (level - _currentZoom) / 100;

                    _currentTop += _currentTop * zoom;
                    _currentLeft += _currentLeft * zoom;
                }
            }

            _currentZoom = level;

            SetImage(new Image()
            {
                Source = effect
            }, effect.Width, effect.Height);
        }

        /// <summary>
        /// Take a snapshot of the image currently in the viewer.
        /// </summary>
        public void SetViewableCaptureImage()
        {
            // Rebuilds the image at the current ImageZoom from the unscaled bitmap, scaling
            // against its pixel dimensions.
            var width = _originalSize.Width * (ImageZoom / 100d);
            var height = _originalSize.Height * (ImageZoom / 100d);

            var effect = new TransformedBitmap(_bitmapSource, new ScaleTransform(width / _bitmapSource.PixelWidth, height / _bitmapSource.PixelHeight));

            // The snapshot bitmap is the size of the control, and the source rectangle starts at
            // the negated offset, so it copies the region currently visible. Example: an offset of
            // -33, -20 on a 200x200 control copies pixels 33 to 233 across and 20 to 220 down.
            using (var bitmap = new Bitmap((int)Width, (int)Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.DrawImage(ImageWpfToGDI(effect), 0, 0, new System.Drawing.Rectangle((int)Decimal.Negate((decimal)_currentLeft), (int)Decimal.Negate((decimal)_currentTop), (int)Width, (int)Height), GraphicsUnit.Pixel);

                    SnapshotImage = ConvertToImageSource(bitmap);
                }
            }
        }

        #region Set Image Methods

        private void SetImage(Image image, double width, double height, bool setStartingPosition = false)
        {
            // The canvas holds at most one Image, and the mouse handlers drag whichever Image was
            // hit.
            ImageCanvas.Children.Clear();

            if (setStartingPosition)
            {
                // The starting position centres the image: for a 266-wide image in a 200-wide
                // control, left is -33.
                _currentLeft = (double)(Decimal.Negate((decimal)(width - Width) / 2));
                _currentTop = (double)(Decimal.Negate((decimal)(height - Height) / 2));
            }

            // _minLeft is the negated overhang, -66 in that example. The clamps below keep the
            // offset between _minLeft and 0, so the image cannot be dragged past its own edge.
            // When the image is narrower than the control, _minLeft is positive and the image is
            // pinned at that offset, against the right edge.
            _minLeft = (double)(Decimal.Negate((decimal)(width - Width)));
            _minTop = (double)(Decimal.Negate((decimal)(height - Height)));

            if (_currentLeft > 0)
            {
                _currentLeft = 0;
            }
            else if (_currentLeft < _minLeft)
            {
                _currentLeft = _minLeft;
            }

            if (_currentTop > 0)
            {
                _currentTop = 0;
            }
            else if (_currentTop < _minTop)
            {
                _currentTop = _minTop;
            }

            Canvas.SetLeft(image, _currentLeft);
            Canvas.SetTop(image, _currentTop);

            ImageCanvas.Children.Add(image);
        }

        private Size GetWidthAndHeight(double width, double height)
        {
            Size size;
            size = new Size();

            // Fits the shorter side to the control. Landscape sources take the control Height; all
            // others, including squares, take the control Width. The other side is scaled by the
            // same ratio and truncated. Example: a 600x800 source in a 200x200 control becomes
            // 200x266. The control's Width and Height must be set to numbers, because converting
            // NaN to decimal throws.
            if (width > height)
            {
                var ratio = Decimal.Divide((decimal)Height, (decimal)height);
                size.Height = Height;
                size.Width = (double)Decimal.Truncate(Decimal.Multiply((decimal)width, ratio));
            }
            else
            {
                var ratio = Decimal.Divide((decimal)Width, (decimal)width);
                size.Width = Width;
                size.Height = (double)Decimal.Truncate(Decimal.Multiply((decimal)height, ratio));
            }

            return size;
        }

        #endregion Set Image Methods

        #region Event Handlers

        private void CanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Image image)
            {
                // Dragging starts only if the canvas actually takes mouse capture, so move events
                // keep arriving even outside it until the button is released.
                if (ImageCanvas.CaptureMouse())
                {
                    _mousePosition = e.GetPosition(ImageCanvas);
                    _draggedImage = image;

                    Panel.SetZIndex(_draggedImage, 1);
                }
            }
        }

        private void CanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_draggedImage != null)
            {
                ImageCanvas.ReleaseMouseCapture();
                Panel.SetZIndex(_draggedImage, 0);
                _draggedImage = null;
            }
        }

        private void CanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (_draggedImage != null)
            {
                Point currentPosition = e.GetPosition(ImageCanvas);
                // Moves by the change since the last event, then stores the new position so each
                // move is incremental. The shared offsets are updated and clamped as in SetImage,
                // so later zooms and snapshots use the dragged position.
                Vector change = currentPosition - _mousePosition;
                _mousePosition = currentPosition;

                _currentLeft = Canvas.GetLeft(_draggedImage) + change.X;
                _currentTop = Canvas.GetTop(_draggedImage) + change.Y;

                if (_currentLeft > 0)
                {
                    _currentLeft = 0;
                }
                else if (_currentLeft < _minLeft)
                {
                    _currentLeft = _minLeft;
                }

                if (_currentTop > 0)
                {
                    _currentTop = 0;
                }
                else if (_currentTop < _minTop)
                {
                    _currentTop = _minTop;
                }

                Canvas.SetLeft(_draggedImage, _currentLeft);
                Canvas.SetTop(_draggedImage, _currentTop);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Round-trips through PNG because GDI cannot read a WPF bitmap directly. Copying into a
        /// new Bitmap detaches the result from the stream, which GDI+ needs kept open for an image
        /// loaded with FromStream.
        /// </summary>
        private System.Drawing.Image ImageWpfToGDI(BitmapSource image)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                var pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(image));
                pngEncoder.Save(memoryStream);
                memoryStream.Flush();
                memoryStream.Position = 0;
                using (var decoded = System.Drawing.Image.FromStream(memoryStream))
                {
                    return new Bitmap(decoded);
                }
            }
        }

        /// <summary>
        /// Serialises the bitmap as BMP and lets ImageSourceConverter decode the bytes into an
        /// ImageSource.
        /// </summary>
        public static ImageSource ConvertToImageSource(Bitmap bitmap)
        {
            var converter = new ImageSourceConverter();
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);

                byte[] collection = stream.ToArray();
                return (ImageSource)converter.ConvertFrom(collection);
            }
        }
        #endregion
    }
}
