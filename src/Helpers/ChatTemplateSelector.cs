/*
 * Chooses the list cell for each chat message from its MessageType string.
 */
using MelveLia.Models;
using MelveLia.Views.Messages;
using Xamarin.Forms;

namespace MelveLia.Helpers
{
    /// <summary>
    /// One cell per MessageType: white and red smoke get their own cells, chat the incoming one.
    /// </summary>
    public class ChatTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The templates are built once per selector, so each call returns the same instance for
        /// the same kind of message.
        /// </summary>
        private readonly DataTemplate incomingDataTemplate = new DataTemplate(typeof(IncomingMessageViewCell));
        private readonly DataTemplate whiteSmokeDataTemplate = new DataTemplate(typeof(WhiteSmokeMessageViewCell));
        private readonly DataTemplate redSmokeDataTemplate = new DataTemplate(typeof(RedSmokeMessageViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a ChatModel. The match is exact and case-sensitive, so "White", ""
            // or null all fall to the incoming cell.
            switch (((ChatModel)item).MessageType)
            {
                case "white":
                    return whiteSmokeDataTemplate;
                case "red":
                    return redSmokeDataTemplate;
                default:
                    return incomingDataTemplate;
            }
        }
    }
}
