/*
 * Supplies the app's legal texts and the expand or collapse state of a list that shows them. The
 * constructor fills Disclaimers with fixed entries, all collapsed. The one-argument
 * ExpandOrCollapseSelectedDisclaimer compares the tapped entry with PreviousSelectedDisclaimer. It
 * closes the earlier entry before opening a new one, and it makes the list redraw each changed
 * entry by reinserting it through UpdateDisclaimers. GetDislaimerContent instead flattens every
 * entry into one FormattedString with bold titles, for display as a single block of text.
 */
using MelveLia.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MelveLia.ViewModels
{
    class DisclaimerViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty and is replaced by the constructor. The setter raises a change notice so a
        /// bound list picks up the new collection.
        /// </summary>
        private ObservableCollection<DisclaimerModel> disclaimers = new ObservableCollection<DisclaimerModel> ();
        public ObservableCollection<DisclaimerModel> Disclaimers 
        { 
            get => disclaimers; 
            set
            {
                disclaimers = value;
                NotifyPropertyChanged("Disclaimers");
            }
        }
        public DisclaimerModel selectedDisclaimer;
        /// <summary>
        /// Selecting an entry opens it and closes the entry selected before it; this setter tracks
        /// its own previous entry, apart from PreviousSelectedDisclaimer.
        /// </summary>
        public DisclaimerModel SelectedDisclaimer
        {
            get => selectedDisclaimer;
            set
            {
                // The same reference means no change, so visibility is left alone and no notice is
                // raised.
                if (selectedDisclaimer != value)
                { 
                    if (selectedDisclaimer != null)
                    {
                        // Null on the first selection, so there is nothing to close.
                        selectedDisclaimer.IsVisible = false;
                    }
                    value.IsVisible = true;    
                    selectedDisclaimer = value;
                    NotifyPropertyChanged("SelectedDisclaimer");
                }
            }
        }
        /// <summary>
        /// Starts empty through the implicit string-to-FormattedString conversion, until
        /// GetDislaimerContent fills it.
        /// </summary>
        private FormattedString disclaimerContent = "";
        public FormattedString DisclaimerContent 
        { 
            get => disclaimerContent;
            set
            {
                disclaimerContent = value;
                NotifyPropertyChanged("DisclaimerContent");
            }
        }
        /// <summary>
        /// The last entry passed to either expand or collapse method. The next tap compares against
        /// it to tell a repeat tap from a new one, and it is null until the first tap.
        /// </summary>
        public DisclaimerModel previousSelectedDisclaimer;
        public DisclaimerModel PreviousSelectedDisclaimer
        {
            get => previousSelectedDisclaimer;
            set
            {
                previousSelectedDisclaimer = value;
                NotifyPropertyChanged("PreviousSelectedDisclaimer");
            }
        }

        public DisclaimerViewModel()
        {
            // Every entry starts with IsVisible false, so the list opens fully collapsed. The
            // order here is the display order, and GetDislaimerContent keeps it.
            Disclaimers = new ObservableCollection<DisclaimerModel>
            {
                new DisclaimerModel
                {
                    // Name is the heading, shown in bold by GetDislaimerContent. Content is the
                    // body, with paragraphs separated by "\n\n".
                    Name = "Legal Disclaimer",
                    Content = "The diagnosis and treatment of depression and other psychiatric disorders requires trained medical professionals. The information provided on and in the app or links to other information are to be used for educational purposes only. It should NOT be used as a substitute for seeking professional care for the diagnosis and treatment of any mental/psychiatric disorders. Our information is designed to be used for peer support only and should be used in connection with professional care. Contact your local crisis hotline, community mental health center, private practitioner, or clergy for professional help.\n\n" +
                    "If you are in crisis, call the U.S. National Suicide Prevention Lifeline, a free, 24-hour hotline, at 1-800-273-8255. If your issue is an emergency, call 911 or go to your nearest emergency room. Outside of the U.S., please call your nearest hospital for local resources.",
                    IsVisible = false
                },
                new DisclaimerModel
                {
                    Name = "Terms and Conditions",
                    Content = "This app is a resource for educational and informational purposes only and should not take the place of a skilled therapist or emergency services. Harbor Light Peer Support LLC, Jordan Ellis, and Casey Ellis are in no way responsible for the actions of those visiting, using, interacting, and participating in activities in and through the app. Harbor Light Peer Support LLC, Jordan Ellis, and Casey Ellis are in no way responsible for the emotional and personal effects that may come from visiting, using, interacting, and participating in activities in and through the app.\n\n" +
                    "The content, comments, programs, and activities in and through the app are not a substitute for compassionate, skilled care in your chosen communities.We do not provide emergency or on-call services.Harbor Light Peer Support LLC, Jordan Ellis, and Casey Ellis do not guarantee or promise a cure, healing, or a specific result. App content is for educational and information purposes only.You are responsible for your own decisions and actions.By visiting, using, interacting, and participating in activities in and through the app you agree to these terms and conditions.The content, comments, programs, and activities in and through the app is NOT therapy. Visiting, using, interacting, and participating in activities in and through the app is not intended nor implied to be a substitute for clinical advice or treatment.\n\n" +
                    "You must be at least 18 years of age to use this app.By using this app you warrant and represent that you are at least 18 years of age. This app is not appropriate for anyone under the age of 18.\n\n" +
                    "You agree that any dispute arising out of the app shall be governed by the laws of the State of Washington and any dispute must be brought in the Superior Court of King County, Washington.",
                    IsVisible = false
                },
                new DisclaimerModel
                {
                    Name = "Disclaimer of Liability",
                    Content = "Neither Harbor Light Peer Support LLC, Jordan Ellis, or Casey Ellis, nor its contributors shall be held liable for any improper or incorrect use of the app or the information described and/or contained herein and assumes no responsibility for anyone’s use of or the information contained in the app. In no event shall Harbor Light Peer Support LLC, Jordan Ellis, or Casey Ellis, or its contributors be liable for any direct, indirect, incidental, special, exemplary, or consequential damages however caused and on any theory of liability, whether in contract, strict liability, tort (including negligence or otherwise), or any other theory arising in any way out of the use of this app, even if advised of the possibly of such damage. This disclaimer of liability applies to any damages or injury, whether based on alleged breach of contract, tortuous behavior, negligence or any other cause of action, including but not limited to damages or injuries caused by any failure of performance, error, omission, interruption, deletion, defect, delay in operation or transmission, computer virus, communication line failure, and/or theft, destruction or unauthorized access to, alteration of, or use of any feature of this app. No warranty expressed or implied is made regarding the accuracy, adequacy, completeness, legality, reliability, or usefulness of the app. All warranties of any kind, expressed or implied, including but not limited to the IMPLIED WARRANTIES OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE, freedom from contamination by computer viruses and non-infringement of proprietary rights ARE DISCLAIMED.",
                    IsVisible = false
                },
                new DisclaimerModel
                {
                    Name = "User Content and Submissions",
                    Content = "Material (including without limitation text, images, audio material, video material, and audio-visual material)(“User Material”) that you submit to the app, for whatever purpose, must not be illegal or unlawful, must not infringe any third party’s legal rights, and must not be capable of giving rise to legal action whether against you or Harbor Light Peer Support LLC or Jordan Ellis or Casey Ellis or a third party. You must not submit any User Material to the app that is or has ever been the subject of any threatened or actual legal proceedings or other similar complaint.\n\n" +
                    "You are responsible for providing accurate, current, and complete information in connection with your use of the app and submission of User Material to the app.You are solely responsible for any User Material that you submit, publish or display on the app, or transmit to other users of the app.You agree that you will not post on the app any defamatory, inaccurate, abusive, obscene, profane, offensive, sexually oriented, threatening, harassing, racially offensive, or illegal material, or any material that infringes or violates another party’s rights(including, but not limited to, intellectual property rights, and rights of privacy and publicity).You understand and agree that Harbor Light Peer Support LLC or Jordan Ellis or Casey Ellis may review and delete any User Material, that in the sole judgment of Harbor Light Peer Support LLC or Jordan Ellis or Casey Ellis violates this agreement or which might be offensive, illegal, or that might violate the rights, harm, or threaten the safety of users of the app.",
                    IsVisible = false
                },
                new DisclaimerModel
                {
                    Name = "Privacy Policy",
                    Content = "When you visit, use, interact, and participate in activities in and through the app, we are collecting your  information. Your information is used only to provide and send you the content or support you request. We never sell or rent your information. If you  have questions about what we do with your information, send an email to: info@harborlight.example",
                    IsVisible = false
                },
                new DisclaimerModel
                {
                    Name = "Intellectual Property",
                    Content = "This app contains intellectual property owned by Harbor Light Peer Support LLC, Jordan Ellis, and Casey Ellis, including trademarks, trade dress, copyrights, proprietary information and other intellectual property. All content and graphics of Harbor Light Peer Support LLC, Jordan Ellis, and Casey Ellis are subject to copyright protection and may not be reproduced in any form without express written consent of the author. You may not modify, publish, transmit, participate in the transfer or sale of, create derivative works from, distribute, display, reproduce or perform, or in any way exploit in any format whatsoever any of the app content, in whole or in part without our prior written consent. We reserve the right to immediately remove your account and access to the app, including any products or services offered through the app, without refund, if you are caught violating this intellectual property policy. By posting content in and to the application, you attest that you are the copyright holder of the content. Harbor Light Peer Support LLC, Jordan Ellis, and Casey Ellis are in no way liable for copyright infringement contained within user’s content.",
                    IsVisible = false
                }
            };
        }
        /// <summary>
        /// Tapping the same entry toggles it. Tapping another entry collapses the previous one and
        /// opens the new one. Each changed entry is reinserted so the list redraws it.
        /// </summary>
        public void ExpandOrCollapseSelectedDisclaimer(DisclaimerModel disclaimer)
        {
            // Reference equality means the same entry was tapped twice. Example: tapping A opens
            // it, tapping A again closes it, and tapping B then closes A and opens B.
            if (PreviousSelectedDisclaimer == disclaimer)
            {
                // A repeat tap flips the entry, so the third tap on the same entry opens it again.
                disclaimer.IsVisible = !disclaimer.IsVisible;
                UpdateDisclaimers(disclaimer);

            }
            else
            {
                // Null only before the first tap, when there is no earlier entry to close.
                if (PreviousSelectedDisclaimer != null)
                {
                    PreviousSelectedDisclaimer.IsVisible = false;
                    // The earlier entry is reinserted even if a repeat tap had already closed it;
                    // this costs only an extra redraw.
                    UpdateDisclaimers(PreviousSelectedDisclaimer);
                }
                // A new entry is always opened, whatever its earlier state.
                disclaimer.IsVisible = true;
                UpdateDisclaimers(disclaimer);

            }
            // Recorded after either branch, so a collapsed entry still counts as the last one
            // tapped, and the next tap on it reopens it.
            PreviousSelectedDisclaimer = disclaimer;
        }
        public void UpdateDisclaimers(DisclaimerModel disclaimer)
        {
            // The entry must already be in Disclaimers, because IndexOf returns -1 otherwise and
            // Insert then throws ArgumentOutOfRangeException. The index is read before Remove,
            // because it cannot be recovered afterwards.
            var index = Disclaimers.IndexOf(disclaimer);
            Disclaimers.Remove(disclaimer);
            // Removing and reinserting at the same position raises collection change notices for
            // that row, so a bound list redraws it with its new IsVisible value while the order
            // stays the same.
            Disclaimers.Insert(index, disclaimer);
        }

        /// <summary>
        /// Follows the same toggle rules as the one-argument form but works on SelectedDisclaimer
        /// and does not reinsert entries. SelectedDisclaimer must be set first, because a null one
        /// throws on the IsVisible access.
        /// </summary>
        public void ExpandOrCollapseSelectedDisclaimer()
        {
            if (PreviousSelectedDisclaimer == SelectedDisclaimer)
            {
                // A repeat selection flips the current entry's open state.
                SelectedDisclaimer.IsVisible = !SelectedDisclaimer.IsVisible;
            }
            else
            {
                if (PreviousSelectedDisclaimer != null) 
                {
                    // Closes only the entry recorded by the last call to either expand or collapse
                    // method.
                    PreviousSelectedDisclaimer.IsVisible = false;
                }
                SelectedDisclaimer.IsVisible = true;
            }
            PreviousSelectedDisclaimer = SelectedDisclaimer;
            SelectedDisclaimer = SelectedDisclaimer;
        }
        /// <summary>
        /// Rebuilds the whole text on each call, so calling it twice does not duplicate spans. Each
        /// entry adds two spans, so the constructor's six entries give twelve.
        /// </summary>
        public void GetDislaimerContent()
        {
            FormattedString formattedString = new FormattedString();
            foreach (DisclaimerModel disclaimer in Disclaimers)
            {
                // The title sits in bold on its own line.
                formattedString.Spans.Add(new Span { Text = disclaimer.Name + "\n", FontAttributes = FontAttributes.Bold });
                // The body is followed by a blank line, which separates it from the next title.
                formattedString.Spans.Add(new Span { Text = disclaimer.Content + "\n\n" });
            }
            // Assigned once at the end, so the view gets a single change notice for the finished
            // text.
            DisclaimerContent = formattedString;
        }
    }
}
