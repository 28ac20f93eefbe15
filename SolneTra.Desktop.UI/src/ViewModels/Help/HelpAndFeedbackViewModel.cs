/*
 * Backs the help and feedback screen: it shows the version and the product icon, opens web help,
 * and opens a feedback dialog whose mode comes from the caller and whose mail goes through the
 * injected mail manager. Close and the feedback dialog both go through the parent screen or the
 * messaging service rather than managing windows here.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;

namespace SolneTra.Desktop.UI.ViewModels.Help
{
    [Export(typeof(HelpAndFeedbackViewModel))]
    internal class HelpAndFeedbackViewModel : Screen
    {
        private readonly IDataRepository dataRepository;
        private readonly IMessagingService messagingService;
        private readonly IMailManager mailManager;

        [ImportingConstructor]
        public HelpAndFeedbackViewModel(IDataRepository dataRepository, IMessagingService messagingService, IMailManager mailManager)
        {
            this.dataRepository = dataRepository;
            this.messagingService = messagingService;
            this.mailManager = mailManager;
        }

        public string Version
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return $"v{version.Major}.{version.Minor}.{version.Revision}";
            }
        }

        /// <summary>
        /// Every read of AppIcon decodes the icon resource again, and the result may be null.
        /// </summary>
        public ImageSource AppIcon => SetMaxSizeIconToImage();
        
        public void Close()
        {
            // Closing goes to the parent screen with a false result; without a Screen parent,
            // nothing happens.
            if (Parent is Screen screen)
            {
                screen.TryClose(false);
            }
        }

        public void Help()
        {
            messagingService.DisplayWindow(new WebHelpViewModel());
        }

        public void ShowFeedbackMessage(int mode)
        {
            // Requires a logged-in user; the name and email are captured when the dialog opens.
            messagingService.DisplayDialog(new EmailFeedbackViewModel(mailManager, messagingService, mode, dataRepository.Users.LoggedInUser.DisplayName, dataRepository.Users.LoggedInUser.Email));
        }

        /// <summary>
        /// Picks the largest frame in the product icon. An icon with a single frame gives null, not
        /// that frame.
        /// </summary>
        private BitmapFrame SetMaxSizeIconToImage()
        {
            using (var iconStream = Application.GetResourceStream(new Uri("Resources/product.ico", UriKind.Relative)).Stream)
            {
                // OnLoad caches the frames during decoding, so they stay usable after the using
                // block disposes the stream.
                var iconDecoder = new IconBitmapDecoder(iconStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                if (iconDecoder.Frames.Count > 1)
                {
                    // Starting at zero lets the first frame of any positive size win. For example,
                    // with frames 16x16, 32x32 and 48x48 the result is 48x48, and a later 64x32
                    // frame would not replace it.
                    double maxHeight = 0;
                    double maxWidth = 0;
                    BitmapFrame bitmapFrame = null;

                    foreach (var frame in iconDecoder.Frames)
                    {
                        // A frame has to be larger in both height and width to replace the current
                        // choice.
                        if (frame.Height > maxHeight && frame.Width > maxWidth)
                        {
                            bitmapFrame = frame;
                            maxHeight = frame.Height;
                            maxWidth = frame.Width;
                        }
                    }
                    return bitmapFrame;
                }
            }

            return null;
        }
    }
}
