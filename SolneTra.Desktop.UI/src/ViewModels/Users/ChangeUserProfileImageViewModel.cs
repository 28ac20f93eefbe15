/*
 * Lets the user pick a new profile image, either by browsing for a file or by choosing one of the
 * existing images, and rotates the three stored images to match. BrosweForImage resets the index
 * to 0 and exposes the file path to the view. SetImageToViewer loads an existing image with
 * _isLoading set, so the SnapshotImage setter does not save it. Any assignment to SnapshotImage
 * made while _isLoading is false encodes the image to BMP bytes, shifts the stored images
 * according to _imageIndexUsed, and closes the parent screen with true.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using Microsoft.Win32;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    class ChangeUserProfileImageViewModel: Screen
    {
        private ImageSource _image;
        private bool _imageLoaded;
        private int _zoomLevel;
        private bool _isLoading;
        /// <summary>
        /// This is 0 after browsing; otherwise it is parsed from the chosen image's Tag. It selects
        /// the shift in SetImageArray.
        /// </summary>
        private int _imageIndexUsed;
        public ChangeUserProfileImageViewModel() { }

        public ChangeUserProfileImageViewModel(byte[] profileImage, byte[] previousImage1, byte[] previousImage2)
        {
            ProfileImage = profileImage;
            PreviousImage1 = previousImage1;
            PreviousImage2 = previousImage2;
        }

        public byte[] ProfileImage { get; private set; }
        public byte[] PreviousImage1 { get; private set; }
        public byte[] PreviousImage2 { get; private set; }

        public int ImageIndexUsed
        {
            get { return _imageIndexUsed; }
        }

        public string ImageViewerPath
        {
            get;
            set;
        }

        public void Cancel()
        {
            if (Parent is Screen parent)
            {
                parent.TryClose(false);
            }
        }
      public void BrosweForImage()
        {
            var dialog = new OpenFileDialog { DefaultExt = ".png", Filter = "All Graphics Types|*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff;*.gif" };
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only true counts as a chosen file.
            if (result == true)
            {
                _imageIndexUsed = 0;
                ImageViewerPath = dialog.FileName;
                NotifyOfPropertyChange(() => ImageViewerPath);
            }
        }

        public int ZoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                _zoomLevel = value;
                NotifyOfPropertyChange(() => ZoomLevel);
            }
        }

        public ImageSource SnapshotImage
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                NotifyOfPropertyChange(() => SnapshotImage);
                // The guard separates a preview load from SetImageToViewer from a final selection,
                // which saves the image and closes the dialog.
                if (!_isLoading)
                {
                    SetImageArray();

                    if (Parent is Screen parent)
                    {
                        parent.TryClose(true);
                    }
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the current image is not a BitmapSource. Each
        /// read re-encodes the image.
        /// </summary>
        public byte[] SnapshotImageAsByteArray => BitmapSourceToByteArray((BitmapSource)_image);

        public bool ImageLoaded
        {
            get { return _imageLoaded; }
            set
            {
                _imageLoaded = value;
                NotifyOfPropertyChange(() => ImageLoaded);
            }
        }

        public void SetImageToViewer(object source)
        {
            if (source is Image img && img.Source != null)
            {
                if (img.Tag != null)
                {
                    // When the Tag does not parse, TryParse sets the index to 0, which leads to
                    // the full three-way shift.
                    int.TryParse(img.Tag.ToString(), out _imageIndexUsed);
                }
                _isLoading = true;
                SnapshotImage = img.Source;
                _isLoading = false;
            }
        }

        private byte[] BitmapSourceToByteArray(BitmapSource image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
        private void SetImageArray()
        {
            // Index 1 replaces only ProfileImage. Index 2 moves the old profile into
            // PreviousImage1 and keeps PreviousImage2. Any other value shifts all three:
            // PreviousImage2 takes PreviousImage1, PreviousImage1 takes the old profile, and the
            // oldest image is dropped.
            switch (_imageIndexUsed)
            {
                case 1:
                {
                    ProfileImage = SnapshotImageAsByteArray;
                    break;
                }
                case 2:
                {
                    PreviousImage1 = ProfileImage;
                    ProfileImage = SnapshotImageAsByteArray;
                    break;
                }
                default:
                {
                    PreviousImage2 = PreviousImage1;
                    PreviousImage1 = ProfileImage;
                    ProfileImage = SnapshotImageAsByteArray;
                    break;
                }
            }
        }
    }
}
