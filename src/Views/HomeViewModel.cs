/*
 * Exposes three observable collections of Group, each behind a property whose setter routes the
 * new collection through the base SmokeViewModel's SetProperty instead of writing the field
 * directly.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Plugin.InAppBilling;
using MelveLia.Models;
using MelveLia.ViewModels;

namespace MelveLia.Views
{
    public class HomeViewModel : SmokeViewModel {
        private ObservableCollection<Group> _groupsList;
        private ObservableCollection<Group> _squadGroups;
        private ObservableCollection<Group> _huntingGroups;

        public ObservableCollection<Group> GroupsList {
            get => _groupsList;
            set => SetProperty(ref _groupsList, value); 
        }

        public ObservableCollection<Group> SquadGroups {
            get => _squadGroups;
            set => SetProperty(ref _squadGroups, value); 
        }

        public ObservableCollection<Group> HuntingGroups {
            get => _huntingGroups;
            set => SetProperty(ref _huntingGroups, value); 
        }

        /// <summary>
        /// The constructor assigns nothing, so all three collections stay null until a caller sets
        /// them, and anything reading them first gets null.
        /// </summary>
        public HomeViewModel() { }
    }
}
