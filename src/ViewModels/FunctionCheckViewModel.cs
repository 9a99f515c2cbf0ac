/*
 * Supplies the fixed pages of a six-step grounding exercise for a view that pages through them.
 * The constructor builds the collection once. The first five steps each name a sense, with a count
 * that falls from five to one, and a sixth page closes with a check-in. BackgroundImageRef holds a
 * key for each step's background image, and Position is a ready-made "n of 6" label, so the view
 * needs no index arithmetic.
 */
using MelveLia.Models;
using System.Collections.ObjectModel;

namespace MelveLia.ViewModels
{
    public class FunctionCheckViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until the constructor runs LoadFunctionCheckContent; nothing else in this class
        /// assigns it.
        /// </summary>
        private ObservableCollection<FunctionCheckModel> functionCheckContent;
        public ObservableCollection<FunctionCheckModel> FunctionCheckContent
        {
            get => functionCheckContent;
            set
            {
                functionCheckContent = value;
                NotifyPropertyChanged("FunctionCheckContent");
            }
        }

        public FunctionCheckViewModel()
        {
            // Filled during construction, so the collection is ready before any binding reads it.
            LoadFunctionCheckContent();
        }

        private void LoadFunctionCheckContent()
        {
            // The order here is the exercise order. The Position strings are written by hand, so
            // adding or moving a step means rewriting every "n of 6" label.
            FunctionCheckContent = new ObservableCollection<FunctionCheckModel>
            {
                new FunctionCheckModel
                {
                    // The counts run 5, 4, 3, 2, 1 across the five sense steps, matching the order
                    // of the pages.
                    Name = "What can you see?",
                    Content = "Name 5 things that are around you right now. Maybe you can see a bird outside the window. You might see a pen on the desk or a spot on the wall. Call out what you see.",
                    BackgroundImageRef = "fc1",
                    Position = "1 of 6"
                },
                new FunctionCheckModel
                {
                    Name = "What can you feel?",
                    Content = "Name 4 things you can touch near you. Maybe it is your hair, maybe it is the floor beneath you, or maybe it is a plant next to you. Whatever it is, touch the items and call out what you can feel.",
                    BackgroundImageRef = "fc2",
                    Position = "2 of 6"
                },
                new FunctionCheckModel
                {
                    Name = "What can you hear?",
                    Content = "Name 3 things you can hear that are outside your own thoughts. Maybe it is the traffic outside, maybe it is a dog barking, or a light buzzing in the distance. Listen closely and call out what you hear.",
                    BackgroundImageRef = "fc3",
                    Position = "3 of 6"
                },
                new FunctionCheckModel
                {
                    Name = "What can you smell?",
                    Content = "Name 2 things you can smell around you. Walk around and smell something like the soap in the bathroom or a pillow on the couch. Take a minute to breathe in what you smell.",
                    BackgroundImageRef = "fc4",
                    Position = "4 of 6"
                },
                new FunctionCheckModel
                {
                    Name = "What can you taste?",
                    Content = "Name 1 thing you can taste right now. Maybe it is a sip of coffee, chewing gum, or even a sandwich. Take a moment to savor the sensation of what you are tasting.",
                    BackgroundImageRef = "fc5",
                    Position = "5 of 6"
                },
                new FunctionCheckModel
                {
                    Name = "How are you doing now?",
                    Content = "Feeling a bit more grounded than when you started? Take a couple moments to focus on your breath. This technique is meant to be done as many times as you need. If you are feeling unsettled, try this again and see what else you can discover around you.",
                    BackgroundImageRef = "fc6",
                    Position = "6 of 6"
                },
            };
        }
    }
}
