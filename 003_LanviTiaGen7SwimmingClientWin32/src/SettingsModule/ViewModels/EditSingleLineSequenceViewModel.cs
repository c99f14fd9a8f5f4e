/*
 * Lets the user choose which scoreboard channels make up a single-line sequence, and in what
 * order, using two lists that hold new copies of the default channel mappings. The constructor
 * sorts each default channel into the chosen list or the available list. The add and remove
 * commands move an entry between the two lists, and the move commands reorder the chosen list.
 * Every selection or list change re-evaluates all four commands, so the buttons stay in step. The
 * caller reads the result through GetSequenceList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.WpfHelpers.BaseClasses;
using Prism.Commands;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    public sealed class EditSingleLineSequenceViewModel : ConfirmationViewModelBase
    {
        /// <summary>
        /// Each command field stays null until its property getter is first read, and then holds
        /// that command.
        /// </summary>
        private DelegateCommand _addItemCommand;
        private ObservableCollection<ScoreboardMapping> _availableItems;
        private DelegateCommand _moveItemDownCommand;
        private DelegateCommand _moveItemUpCommand;
        private DelegateCommand _removeItemCommand;
        private ScoreboardMapping _selectedAvailableItem;
        private ScoreboardMapping _selectedItem;
        private ObservableCollection<ScoreboardMapping> _selectedItems;

        /// <summary>
        /// The sequence must not be null, because Contains is called on it for every default
        /// mapping.
        /// </summary>
        public EditSingleLineSequenceViewModel(List<byte> sequence)
        {
            Title = Resources.Edit + " " + Resources.ScoreboardSequenceItems;

            AvailableItems = new ObservableCollection<ScoreboardMapping>();
            SelectedItems = new ObservableCollection<ScoreboardMapping>();

            // Any default channel that is neither in the sequence nor a single-line channel goes
            // into neither list.
            var availableItems = ScoreboardDefaults.DefaultMappings;
            var singleLineItems = ScoreboardDefaults.SingleLineChannels;

            // Chosen entries are added in DefaultMappings order, not in the order of the incoming
            // sequence. Duplicate values in the sequence still give only one entry, because only
            // Contains is tested.
            foreach (var item in availableItems)
            {
                // A channel found in the sequence is chosen even if it is not among the
                // single-line channels.
                if (sequence.Contains((byte) item.ChannelNumber))
                {
                    // New instances are created, so the dialog edits its own objects rather than
                    // the shared default entries.
                    SelectedItems.Add(new ScoreboardMapping
                        {ChannelNumber = item.ChannelNumber, Description = item.Description});
                }
                else if (singleLineItems.Contains(item.ChannelNumber))
                {
                    AvailableItems.Add(new ScoreboardMapping
                        {ChannelNumber = item.ChannelNumber, Description = item.Description});
                }
            }

            // Monitor property changes to enable or disable buttons
            PropertyChanged += OnPropertyChanged;

            // Monitor collection changes to enable or disable buttons
            AvailableItems.CollectionChanged += AvailableItemsOnCollectionChanged;

            // Monitor collection changes to enable or disable buttons
            SelectedItems.CollectionChanged += SelectedItemsOnCollectionChanged;
        }

        /// <summary>
        /// The command is built on first access. RaiseCanExecuteChanged also reads this getter,
        /// which can be what creates it.
        /// </summary>
        public DelegateCommand AddItemCommand
        {
            get
            {
                return _addItemCommand ??
                       (_addItemCommand = new DelegateCommand(AddItem, CanAddItem));
            }
        }

        public ObservableCollection<ScoreboardMapping> AvailableItems
        {
            get { return _availableItems; }
            set { SetProperty(ref _availableItems, value); }
        }

        public DelegateCommand MoveItemDownCommand
        {
            get
            {
                return _moveItemDownCommand ??
                       (_moveItemDownCommand = new DelegateCommand(MoveItemDown, CanMoveItemDown));
            }
        }

        public DelegateCommand MoveItemUpCommand
        {
            get
            {
                return _moveItemUpCommand ??
                       (_moveItemUpCommand = new DelegateCommand(MoveItemUp, CanMoveItemUp));
            }
        }

        public DelegateCommand RemoveItemCommand
        {
            get
            {
                return _removeItemCommand ??
                       (_removeItemCommand = new DelegateCommand(RemoveItem, CanRemoveItem));
            }
        }

        public ScoreboardMapping SelectedAvailableItem
        {
            get { return _selectedAvailableItem; }
            set { SetProperty(ref _selectedAvailableItem, value); }
        }

        public ScoreboardMapping SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        public ObservableCollection<ScoreboardMapping> SelectedItems
        {
            get { return _selectedItems; }
            set { SetProperty(ref _selectedItems, value); }
        }

        /// <summary>
        /// The entry is kept in a local first, so the same object is added even if the selection
        /// property changes while the entry is being removed.
        /// </summary>
        private void AddItem()
        {
            if (SelectedAvailableItem != null)
            {
                var item = SelectedAvailableItem;
                AvailableItems.Remove(SelectedAvailableItem);
                SelectedItems.Add(item);
            }
        }

        private void AvailableItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            RaiseCanExecuteChanged();
        }

        private bool CanAddItem()
        {
            return SelectedAvailableItem != null;
        }

        /// <summary>
        /// With three entries and the second one selected, the index is 1 and the last index is 2,
        /// so the command is enabled. After one move, the index is 2 and the command turns off.
        /// </summary>
        private bool CanMoveItemDown()
        {
            return SelectedItem != null && SelectedItems.IndexOf(SelectedItem) != SelectedItems.Count - 1;
        }

        private bool CanMoveItemUp()
        {
            return SelectedItem != null && SelectedItems.IndexOf(SelectedItem) != 0;
        }

        private bool CanRemoveItem()
        {
            return SelectedItem != null;
        }

        /// <summary>
        /// The list follows the display order of the chosen entries. For example, if they show
        /// channels 5, 2 and 9, the result is [5, 2, 9].
        /// </summary>
        public List<int> GetSequenceList()
        {
            return SelectedItems.Select(i => i.ChannelNumber).ToList();
        }

        private void MoveItemDown()
        {
            if (SelectedItem != null)
            {
                // The Move call raises CollectionChanged, which refreshes the up and down commands
                // for the new position.
                var index = SelectedItems.IndexOf(SelectedItem);
                SelectedItems.Move(index, index + 1);
            }
        }

        private void MoveItemUp()
        {
            if (SelectedItem != null)
            {
                var index = SelectedItems.IndexOf(SelectedItem);
                SelectedItems.Move(index, index - 1);
            }
        }

        /// <summary>
        /// Only the two selection properties affect whether the commands can run.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(SelectedItem):
                case nameof(SelectedAvailableItem):
                    RaiseCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// All four commands are refreshed together, because one add, remove or move can change any
        /// of their conditions. For example, moving an entry to the end disables move-down.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            AddItemCommand.RaiseCanExecuteChanged();
            RemoveItemCommand.RaiseCanExecuteChanged();
            MoveItemUpCommand.RaiseCanExecuteChanged();
            MoveItemDownCommand.RaiseCanExecuteChanged();
        }

        private void RemoveItem()
        {
            if (SelectedItem != null)
            {
                var item = SelectedItem;
                SelectedItems.Remove(item);
                AvailableItems.Add(item);
            }
        }

        private void SelectedItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            RaiseCanExecuteChanged();
        }
    }
}
