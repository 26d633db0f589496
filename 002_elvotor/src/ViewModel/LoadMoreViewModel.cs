/*
 * Keeps a growing list of strains for paged display. The constructor requests the first batch, and
 * each run of LoadMoreItemsCommand fetches the next batch from App.parseManager, starting at the
 * current count, and appends it to Strains while IsBusy is set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace elvotor.ViewModel
{
    public class LoadMoreViewModel : INotifyPropertyChanged
    {
        private bool isBusy;
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<StrainsModel> Strains { get; set; }

        public Command<object> LoadMoreItemsCommand { get; set; }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Upper bound on how many strains the list may hold; loading stops once Strains reaches
        /// it.
        /// </summary>
        private int totalItems = 4616;
        private int LoadQuantity = 100;

        public LoadMoreViewModel()
        {
            this.Strains = new ObservableCollection<StrainsModel>();
            this.AddStrains(0, this.LoadQuantity);
            this.LoadMoreItemsCommand = new Command<object>(this.LoadMoreItems, this.CanLoadMoreItems);
        }

        /// <summary>
        /// Enables the command only while fewer than totalItems strains are loaded.
        /// </summary>
        private bool CanLoadMoreItems(object obj)
        {
            if (this.Strains.Count >= this.totalItems)
            {
                return false;
            }
            
            return true;
        }

        async void  LoadMoreItems(object obj)
        {
            try
            {
                IsBusy = true;

                await Task.Delay(1000);

                var length = this.Strains.Count;
                // Trims the last batch so the list never passes totalItems; with 4600 loaded, 4600
                // + 100 >= 4616, so only 16 are requested.
                var needLoadQuantity = length + this.LoadQuantity >= totalItems ? totalItems - length : this.LoadQuantity;
                await this.AddStrains(length, needLoadQuantity);
            }
            catch (Exception)
            { }
            finally
            { 
                // Cleared in finally so the busy state resets even if the fetch throws.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Appends items one by one, so the ObservableCollection raises a change notification for
        /// each item.
        /// </summary>
        async Task AddStrains(int index, int count)
        {
            var tempLIst =  await App.parseManager.GetCompleteIndexStrainListDataAsync(index, count);

            foreach (var strain in tempLIst)
            {
                this.Strains.Add(strain);
            }
            
        }
        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
