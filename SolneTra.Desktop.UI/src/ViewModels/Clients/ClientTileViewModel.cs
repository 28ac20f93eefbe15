/*
 * Backs a client tile that highlights the current search text inside the client name, UTR and
 * reference. Each of these values is split around its first case-insensitive match into a part
 * before, the matched text and a part after, exposed as Part1, Highlighted and Part2 properties so
 * the view can style the middle part differently. Changing SearchCriteria re-splits all three
 * values, while changing one value re-splits only that value. Apart from the split parts, only
 * IsVisible raises change notifications.
 */
using Caliburn.Micro;
using System.Windows.Media;
using SolneTra.Domain;

namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    internal class ClientTileViewModel : Screen
    {
        private string clientName;
        private string utr;
        private string reference;
        private string searchCriteria;
        private bool isVisible;

        public int Id { get; set; }

        public DrawingImage ImageSource { get; set; }

        public string SearchCriteria
        {
            get
            {
                return searchCriteria;
            }
            set
            {
                // An unchanged value does nothing. A new value re-splits all three fields, so
                // every highlight follows the search text.
                if (searchCriteria != value)
                {
                    searchCriteria = value;
                    this.SplitClientData();
                    this.SplitUTRData();
                    this.SplitReferenceData();
                }
            }
        }

        public string ClientName
        {
            get
            {
                return clientName;
            }
            set
            {
                // ClientName raises no notification for itself; only the split parts it feeds are
                // notified.
                if (clientName != value)
                {
                    clientName = value;
                    this.SplitClientData();
                }
            }
        }

        public string UTR
        {
            get
            {
                return utr;
            }
            set
            {
                if (utr != value)
                {
                    utr = value;
                    this.SplitUTRData();
                }
            }
        }

        public string Reference
        {
            get
            {
                return reference;
            }
            set
            {
                if (reference != value)
                {
                    reference = value;
                    this.SplitReferenceData();
                }
            }
        }

        public ClientType ClientType { get; set; }

        public bool IsProtected { get; set; }

        public bool PasswordHasBeenEntered { get; set; }

        /// <summary>
        /// This holds the text before the match, or the whole name when there is no search text or
        /// no match. It stays null until a non-empty name has been set.
        /// </summary>
        public string ClientPart1 { get; private set; }

        public string ClientPart2 { get; private set; }

        /// <summary>
        /// The matched slice is cut from the original name, so it keeps the name's casing rather
        /// than the search text's.
        /// </summary>
        public string ClientHighlighted { get; private set; }

        public string UTRPart1 { get; private set; }

        public string UTRPart2 { get; private set; }

        public string UTRHighlighted { get; private set; }

        public string ReferencePart1 { get; private set; }

        public string ReferencePart2 { get; private set; }

        public string ReferenceHighlighted { get; private set; }

        /// <summary>
        /// Example: with the name "Smith &amp; Co" and the search "ith", the lowered IndexOf gives
        /// 2. That yields Part1 "Sm" and Highlighted "ith"; pos then becomes 5, giving Part2 "
        /// &amp; Co".
        /// </summary>
        private void SplitClientData()
        {
            // A null or empty name leaves the previous parts in place and raises no notifications.
            if (!string.IsNullOrEmpty(this.ClientName))
            {
                // The parts start as "whole name, nothing highlighted" and are overwritten only
                // when a match is found.
                this.ClientPart1 = this.ClientName;
                this.ClientHighlighted = string.Empty;
                this.ClientPart2 = string.Empty;
                if (!string.IsNullOrEmpty(this.SearchCriteria))
                {
                    // Only the first occurrence is highlighted; any later matches stay inside
                    // Part2.
                    var pos = this.ClientName.ToLower().IndexOf(this.SearchCriteria.ToLower());
                    if (pos >= 0)
                    {
                        this.ClientPart1 = this.ClientName.Substring(0, pos);
                        this.ClientHighlighted = this.ClientName.Substring(pos, this.SearchCriteria.Length);
                        pos = pos + this.SearchCriteria.Length;
                        this.ClientPart2 = this.ClientName.Substring(pos, this.ClientName.Length - pos);
                    }
                }

                // Notifications are raised even when nothing matched, so the view drops a
                // highlight left from an earlier search.
                this.NotifyOfPropertyChange(() => ClientPart1);
                this.NotifyOfPropertyChange(() => ClientHighlighted);
                this.NotifyOfPropertyChange(() => ClientPart2);
            }
        }

        /// <summary>
        /// This uses the same algorithm as SplitClientData. For example, the UTR "1234567890" with
        /// the search "456" gives "123", "456" and "7890".
        /// </summary>
        private void SplitUTRData()
        {
            if (!string.IsNullOrEmpty(this.UTR))
            {
                this.UTRPart1 = this.UTR;
                this.UTRHighlighted = string.Empty;
                this.UTRPart2 = string.Empty;
                if (!string.IsNullOrEmpty(this.SearchCriteria))
                {
                    var pos = this.UTR.ToLower().IndexOf(this.SearchCriteria.ToLower());
                    if (pos >= 0)
                    {
                        this.UTRPart1 = this.UTR.Substring(0, pos);
                        this.UTRHighlighted = this.UTR.Substring(pos, this.SearchCriteria.Length);
                        pos = pos + this.SearchCriteria.Length;
                        this.UTRPart2 = this.UTR.Substring(pos, this.UTR.Length - pos);
                    }
                }

                this.NotifyOfPropertyChange(() => UTRPart1);
                this.NotifyOfPropertyChange(() => UTRHighlighted);
                this.NotifyOfPropertyChange(() => UTRPart2);
            }
        }

        /// <summary>
        /// This uses the same algorithm again, applied to Reference.
        /// </summary>
        private void SplitReferenceData()
        {
            if (!string.IsNullOrEmpty(this.Reference))
            {
                this.ReferencePart1 = this.Reference;
                this.ReferenceHighlighted = string.Empty;
                this.ReferencePart2 = string.Empty;
                if (!string.IsNullOrEmpty(this.SearchCriteria))
                {
                    var pos = this.Reference.ToLower().IndexOf(this.SearchCriteria.ToLower());
                    if (pos >= 0)
                    {
                        this.ReferencePart1 = this.Reference.Substring(0, pos);
                        this.ReferenceHighlighted = this.Reference.Substring(pos, this.SearchCriteria.Length);
                        pos = pos + this.SearchCriteria.Length;
                        this.ReferencePart2 = this.Reference.Substring(pos, this.Reference.Length - pos);
                    }
                }

                this.NotifyOfPropertyChange(() => ReferencePart1);
                this.NotifyOfPropertyChange(() => ReferenceHighlighted);
                this.NotifyOfPropertyChange(() => ReferencePart2);
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                // A notification is raised only when the value actually changes.
                if (isVisible != value)
                {
                    isVisible = value;
                    this.NotifyOfPropertyChange(() => IsVisible);
                }
            }
        }
    }
}
